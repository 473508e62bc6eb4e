/*
 * Places plugin commands on the Revit ribbon from a Ribbon configuration, either on a custom tab
 * or on the Add-Ins tab, and manages where that custom tab sits and whether it is active. The
 * constructor validates the commands. CreateRibbon then creates the tab, finds or creates the
 * panel, and adds either one push button or a split button holding the commands. The panel and
 * split button it finds are kept in fields that later steps read, so the tab and panel steps must
 * run before the button steps. Tab order is shared across sessions through a current-user registry
 * value that SaveTabOrderInfo writes and CreatePluginsTab reads.
 */
#region namespaces

using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Models.CustomerData;
using ArgumentException = Autodesk.Revit.Exceptions.ArgumentException;

#endregion

namespace BelviLix.Plugins.Revit.Ribbon;

public class RibbonApplication
{
    #region constructors

    public RibbonApplication( UIControlledApplication uiApp, Assembly assembly, Ribbon ribbon )
    {
        // Every command needs an ID because the ID becomes part of the button name built by
        // RibbonCommand.Name. Validation runs before any field is set, so a failing constructor
        // leaves no instance.
        if ( ribbon.Commands.Any( command => string.IsNullOrEmpty( command.Id ) ) )
            throw new Exception( "Ribbon command ID is mandatory." );
        // Uniqueness is checked only for two or more commands, the case where several push buttons
        // share one split button; duplicate IDs would give equal button names there.
        if ( ribbon.SplitButton )
        {
            var commandIdList = ribbon.Commands.Select( command => command.Id ).ToList();
            if ( commandIdList.Distinct().Count() != commandIdList.Count )
                throw new Exception( "Ribbon command IDs must be unique." );
        }

        this.uiApp = uiApp;
        this.assembly = assembly;
        this.ribbon = ribbon;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Builds a new SplitButtonData on each access, named by SplitButtonId so that a later
    /// GetRibbonSplitButton call can find the same button again, with ApplicationName as its
    /// caption.
    /// </summary>
    private SplitButtonData NewSplitButton => new(SplitButtonId(), CustomerSpecificData.ApplicationName);

    #endregion

    #region public methods

    /// <summary>
    /// Clears IsActive on every ribbon tab; ShowConnectTab calls this before ShowBelviLixConnectTab
    /// so that only the plugin tab ends up active.
    /// </summary>
    public static void DeactivateAllTabs()
    {
        if (Autodesk.Windows.ComponentManager.Ribbon?.Tabs == null)
            return;

        foreach ( var commandsTab in Autodesk.Windows.ComponentManager.Ribbon?.Tabs ) commandsTab.IsActive = false;
    }

    public static void ShowBelviLixConnectTab()
    {
        if (Autodesk.Windows.ComponentManager.Ribbon?.Tabs == null)
            return;

        // Matches on the exact title, so every tab titled PluginsTabTitle is activated; if no such
        // tab exists, all tabs stay inactive after DeactivateAllTabs.
        foreach ( var commandsTab in Autodesk.Windows.ComponentManager.Ribbon?.Tabs )
            if ( commandsTab is not null && !string.IsNullOrEmpty( commandsTab.Title ) && commandsTab.Title.Equals( PluginsTabTitle ) )
                commandsTab.IsActive = true;
    }

    /// <summary>
    /// Saves 1 when the other BelviLix tab sits before the Connect tab and 0 otherwise;
    /// CreatePluginsTab skips reordering when it reads 1.
    /// </summary>
    public static void SaveTabOrderInfo()
    {
        Autodesk.Windows.RibbonControl ribbonControl = Autodesk.Windows.ComponentManager.Ribbon;
        if ( ribbonControl is null ) return;

        Autodesk.Windows.RibbonTabCollection tabs = ribbonControl.Tabs;
        // When Tabs is null, the null-conditional gives null for both indexes; null < 0 is false
        // while null == null is true, so the method returns at the equality check without writing.
        int? connectTabIndex = tabs?.IndexOf( tabs.First( tab => !string.IsNullOrEmpty( tab.Title ) && tab.Title.Equals( PluginsTabTitle ) ) );
        int? mCadTabIndex = tabs?.IndexOf( tabs.First( tab => !string.IsNullOrEmpty( tab.Title ) && tab.Title.Contains( "BelviLix" ) && !tab.Title.Contains( "Connect" ) ) );

        if ( connectTabIndex < 0 || mCadTabIndex < 0 )
            return;

        if ( connectTabIndex == mCadTabIndex )
            return;

        // Example: the other tab at index 2 and the Connect tab at index 5 gives 2 < 5, so 1 is
        // stored; the reverse order stores 0.
        WinRegistryReader.WriteRegistryCurrentUser( KeyName, ValueName, mCadTabIndex < connectTabIndex ? 1 : 0 );
    }

    /// <summary>
    /// Creates ribbon items.
    /// </summary>
    public void CreateRibbon()
    {
        try
        {
            // Order matters: the panel is created on the tab PluginsTabTitle, so that tab must
            // exist first, and the button steps read the ribbonPanel field that
            // GetPluginRibbonPanel sets.
            CreatePluginsTab();
            GetPluginRibbonPanel();

            // An explicit SplitButtonId puts even a single command into a split button. Without
            // one, two or more commands give a split button, one gives a push button, and zero
            // adds nothing.
            if ( CombinedSplitButton() || ribbon.SplitButton )
                AddButtons();
            else if ( ribbon.SingleButton ) AddButton();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Creates ribbon items to Add-Ins tab.
    /// </summary>
    public void CreateRibbonToAddInsTab()
    {
        try
        {
            try
            {
                // Uses the same find-or-create logic as GetPluginRibbonPanel, but on the built-in
                // Add-Ins tab, so no custom tab has to be created first.
                ribbonPanel = uiApp.CreateRibbonPanel(Tab.AddIns, CustomerSpecificData.ManufacturerId);
                ribbonPanel.Title = ribbon.PanelTitle.Trim();
            }
            catch ( ArgumentException )
            {
                // Panel already exists
                try
                {
                    var ribbonPanels = uiApp.GetRibbonPanels( Tab.AddIns );
                    foreach ( var panel in ribbonPanels )
                    {
                        // Panels are matched by Name, the internal name passed to
                        // CreateRibbonPanel, and not by the displayed Title taken from PanelTitle.
                        if ( !panel.Name.Equals( CustomerSpecificData.ManufacturerId ) ) continue;
                        ribbonPanel = panel;
                        break;
                    }
                }
                catch
                {
                }
            }

            ribbonPanel.Visible = ribbon.PanelVisibility;
            if ( CombinedSplitButton() || ribbon.SplitButton )
                AddButtons();
            else if ( ribbon.SingleButton )
                AddButton();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Gets ID for split button
    /// </summary>
    private string SplitButtonId() =>
        string.IsNullOrEmpty( ribbon.SplitButtonId ) ? CustomerSpecificData.ModuleId : ribbon.SplitButtonId;

    /// <summary>
    /// True only when the configuration names a split button. Several Ribbon configurations that
    /// give the same ID then add their commands to one shared split button on the same panel,
    /// because GetRibbonSplitButton reuses an existing button with that name.
    /// </summary>
    private bool CombinedSplitButton() => !string.IsNullOrEmpty( ribbon.SplitButtonId );

    /// <summary>
    /// Current-user registry key and value through which SaveTabOrderInfo and CreatePluginsTab
    /// share the user's tab-order choice.
    /// </summary>
    const string KeyName = @"Software\Welvidor Oy\MagiCloud Connect\UI\Revit";
    const string ValueName = "UserModifiedTabLayout";
    const string PluginsTabTitle = "BelviLix Connect";

    #endregion

    #region private methods

    /// <summary>
    /// Creates custom ribbon tab
    /// </summary>
    private void CreatePluginsTab()
    {
        if ( Autodesk.Windows.ComponentManager.Ribbon == null || Autodesk.Windows.ComponentManager.Ribbon.Tabs == null )
            return;

        Autodesk.Windows.RibbonTabCollection tabs = Autodesk.Windows.ComponentManager.Ribbon.Tabs;

        // If a tab with this title already exists, no second tab is created and its current
        // position is left as it is.
        if ( tabs.Any( tab => tab is not null && !string.IsNullOrEmpty( tab.Title ) && tab.Title.Equals( PluginsTabTitle ) ) )
            return;

        // When no tab exists apart from BelviLix ones, the new tab is only created and no
        // reordering is done.
        if ( !tabs.Any( tab => tab is not null && !string.IsNullOrEmpty( tab.Title ) && !tab.Title.Contains( "BelviLix" ) ) )
        {
            uiApp.CreateRibbonTab( PluginsTabTitle );
        }
        else
        {
            uiApp.CreateRibbonTab( PluginsTabTitle );
            // Only the value 1 stops the move; any other value read here lets the default
            // reordering go ahead.
            var userHasModifiedTabLayoutValue = WinRegistryReader.GetRegistryValueDataCurrentUser<int>( KeyName, ValueName );

            // Value 1 records that the user placed the Connect tab after the other BelviLix tab,
            // so the default move is skipped.
            if ( userHasModifiedTabLayoutValue == 1 ) return;

            // Despite the name, First finds the earliest tab whose title contains "BelviLix"; the
            // Connect tab itself matches, so both indexes can coincide.
            int lastBelviLixTabIndex = tabs.IndexOf( tabs.First( tab => !string.IsNullOrEmpty( tab.Title ) && tab.Title.Contains( "BelviLix" ) ) );
            int connectTabIndex     = tabs.IndexOf( tabs.First( tab => !string.IsNullOrEmpty( tab.Title ) && tab.Title.Contains( PluginsTabTitle ) ) );
            // Example: the first matching tab is at index 4 and the new Connect tab is at 9.
            // Because 9 is not less than 4, the Connect tab is removed from 9 and inserted at 4,
            // which pushes the other tab to 5. If the Connect tab is itself the first match, both
            // indexes are equal and it goes back where it was.
            if ( lastBelviLixTabIndex < 0 || connectTabIndex < 0 || connectTabIndex < lastBelviLixTabIndex )
                return;

            // Move
            var tab = tabs[connectTabIndex];
            tabs.Remove( tab );
            // Removing before inserting leaves the earlier index unchanged, so the Connect tab
            // lands just before the other BelviLix tab.
            tabs.Insert( lastBelviLixTabIndex, tab );
        }
    }


    /// <summary>
    /// Gets plugin ribbon panel. Creates a new if panel doesn't exist.
    /// </summary>
    private void GetPluginRibbonPanel()
    {
        try
        {
            // The catch below takes Revit's ArgumentException, aliased in the usings, to mean that
            // a panel with this name already exists on the tab.
            ribbonPanel = uiApp.CreateRibbonPanel( PluginsTabTitle, CustomerSpecificData.ManufacturerId );
            ribbonPanel.Title = ribbon.PanelTitle.Trim();
        }
        catch ( ArgumentException )
        {
            // Panel already exists
            try
            {
                var ribbonPanels = uiApp.GetRibbonPanels( PluginsTabTitle );
                foreach ( var panel in ribbonPanels )
                {
                    if ( !panel.Name.Equals( CustomerSpecificData.ManufacturerId ) ) continue;
                    ribbonPanel = panel;
                    break;
                }
            }
            catch
            {
            }
        }

        // Visibility is applied to both a new panel and a found one, so PanelVisibility can also
        // hide a panel created by an earlier call.
        ribbonPanel.Visible = ribbon.PanelVisibility;
    }

    /// <summary>
    /// Gets plugins split-button or creates a new if the button doesn't exist.
    /// </summary>
    private void GetRibbonSplitButton()
    {
        try
        {
            if ( ribbonPanel == null ) return;
            var items = ribbonPanel.GetItems();
            foreach ( var item in items )
            {
                if ( item is not SplitButton button ) continue;
                // Only a split button whose Name equals SplitButtonId is reused; other split
                // buttons on the same panel are left alone.
                if ( string.IsNullOrEmpty( button.Name ) || !button.Name.Equals( SplitButtonId() ) ) continue;
                ribbonSplitButton = button;
                return;
            }

            // AddItem returns a RibbonItem, and the as-cast yields the SplitButton that AddButtons
            // fills. Any exception leaves ribbonSplitButton unchanged, and AddButtons returns
            // early if it is null.
            ribbonSplitButton = ribbonPanel.AddItem( NewSplitButton ) as SplitButton;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Adds pushbutton to the ribbon.
    /// </summary>
    private void AddButton()
    {
        if ( ribbonPanel == null ) return;
        // Only the first command is used; CreateRibbon calls this only when exactly one command
        // exists and no split-button ID is set.
        var command = ribbon.Commands.First();
        // The button runs the class named by ClassName from the assembly file at
        // assembly.Location; the name ModuleId-Id keeps buttons for different commands apart.
        if ( ribbonPanel.AddItem( new PushButtonData( command.Name(), command.Text, assembly.Location, command.ClassName ) )
            is not PushButton pushButton ) return;

        pushButton.Image = BitmapToImageSource.Convert( command.SmallImage );
        pushButton.LargeImage = BitmapToImageSource.Convert( command.LargeImage );
        pushButton.ToolTip = command.ToolTip;
        pushButton.ToolTipImage = BitmapToImageSource.Convert( command.ToolTipImage );
        pushButton.LongDescription = command.Description;
    }

    /// <summary>
    /// Adds buttons to the split button, if "SplitButton" is true
    /// </summary>
    private void AddButtons()
    {
        GetRibbonSplitButton();
        if ( ribbonSplitButton == null ) return;

        // Each command is appended after any buttons already in the split button, so a shared
        // split button collects commands from several configurations in call order.
        foreach ( var command in ribbon.Commands )
        {
            PushButtonData data = new PushButtonData( command.Name(), command.Text, assembly.Location, command.ClassName )
            {
                ToolTip = command.ToolTip,
                LongDescription = command.Description,
                Image = BitmapToImageSource.Convert( command.SmallImage ),
                LargeImage = BitmapToImageSource.Convert( command.LargeImage ),
                ToolTipImage = BitmapToImageSource.Convert( command.ToolTipImage )
            };
            var pushButtonData = data;

            ribbonSplitButton.AddPushButton( pushButtonData );

            // The result of AddPushButton is not kept, so the button just added is taken as the
            // last item of the split button.
            var item = ribbonSplitButton.GetItems().Last() as PushButton;
            item.Enabled = true;
        }
    }

    #endregion

    #region instance fields

    private readonly UIControlledApplication uiApp;
    private readonly Assembly assembly;
    private readonly Ribbon ribbon;
    private RibbonPanel showRibbonPanel;
    /// <summary>
    /// Set by GetPluginRibbonPanel or CreateRibbonToAddInsTab and read by the button steps; if a
    /// later lookup finds nothing, it keeps the value from an earlier call.
    /// </summary>
    private RibbonPanel ribbonPanel;
    /// <summary>
    /// Filled by GetRibbonSplitButton just before AddButtons uses it.
    /// </summary>
    private SplitButton ribbonSplitButton;

    #endregion
}
