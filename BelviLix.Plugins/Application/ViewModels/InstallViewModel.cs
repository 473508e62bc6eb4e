using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The install dialog of air handling units: the units of the project with their components, which
    /// ones to install, the project system each duct and pipe connection joins, and the unit shown. In
    /// insert and import mode every unit is new and selected; in view mode nothing is installed.
    /// </summary>
    public class InstallViewModel : INotifyPropertyChanged
    {
        private PluginAhu currentAhuOrComponent;

        public InstallViewModel(PluginPlatform platform, List<BelviLixProjectSystem> projectSystems, AhuProject project,
            InstallViewMode mode, bool validateSystems, bool showPreview)
        {
            Platform = platform;
            Project = project;
            Mode = mode;
            ValidateSystems = validateSystems;
            ShowPreview = showPreview;
            ProjectSystems = projectSystems ?? new List<BelviLixProjectSystem>();
            CustomerSpecificData = project.Ahus.Select(a => a.CustomerData).FirstOrDefault(c => c != null)
                                   ?? global::BelviLix.Plugins.Models.CustomerData.CustomerData.CustomerSpecificData;

            AhusAndComponentsVM = new List<InstallPluginAhuViewModel>();
            foreach (var ahu in project.Ahus)
            {
                if (mode == InstallViewMode.Insert || mode == InstallViewMode.Install || mode == InstallViewMode.Import)
                {
                    ahu.UpdateAction = UpdateActions.NewAHU;
                    ahu.Selected = true;
                }
                else if (mode == InstallViewMode.View)
                {
                    ahu.Selected = false;
                }
                AhusAndComponentsVM.Add(new InstallPluginAhuViewModel(this, ahu, ProjectSystems));
                foreach (var component in ahu.Childs)
                    AhusAndComponentsVM.Add(new InstallPluginAhuViewModel(this, component, ProjectSystems));
            }
            currentAhuOrComponent = project.Ahus.FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PluginPlatform Platform { get; }
        public AhuProject Project { get; }
        public InstallViewMode Mode { get; }
        public bool ValidateSystems { get; }
        public bool ShowPreview { get; }
        public List<BelviLixProjectSystem> ProjectSystems { get; }
        public global::BelviLix.Plugins.Models.CustomerData.CustomerData CustomerSpecificData { get; }
        public List<InstallPluginAhuViewModel> AhusAndComponentsVM { get; }

        public string Title
        {
            get
            {
                switch (Mode)
                {
                    case InstallViewMode.Import:
                        return "Import air handling unit";
                    case InstallViewMode.Modify:
                        return "Update air handling unit";
                    case InstallViewMode.View:
                        return "Air handling unit data";
                    default:
                        return "Install air handling unit";
                }
            }
        }

        public bool IsReadOnly => Mode == InstallViewMode.View;

        /// <summary>
        /// The unit or component shown (its data and preview).
        /// </summary>
        public PluginAhu CurrentAhuOrComponent
        {
            get => currentAhuOrComponent;
            set
            {
                currentAhuOrComponent = value;
                OnPropertyChanged(nameof(CurrentAhuOrComponent));
            }
        }

        /// <summary>
        /// The selected units that still lack a system for a connection, when systems are validated.
        /// </summary>
        public List<string> MissingSystems
        {
            get
            {
                if (!ValidateSystems)
                    return new List<string>();
                return AhusAndComponentsVM.Where(vm => !vm.Ahu.IsComponent && vm.Ahu.Selected)
                    .SelectMany(vm => vm.Connections.Where(c => c.IsMissing).Select(c => vm.Name + ": " + c.Name)).ToList();
            }
        }

        /// <summary>
        /// OK is offered when not only viewing, some unit is selected and, when systems are
        /// validated, every connection of the selected units has its system.
        /// </summary>
        public bool CanInstall => !IsReadOnly && AhusAndComponentsVM.Any(vm => vm.Ahu.Selected && !vm.Ahu.IsComponent) &&
                                  MissingSystems.Count == 0;

        internal void SelectionChanged()
        {
            OnPropertyChanged(nameof(CanInstall));
            OnPropertyChanged(nameof(MissingSystems));
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
