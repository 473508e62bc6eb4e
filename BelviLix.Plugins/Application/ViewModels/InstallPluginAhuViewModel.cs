using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// One unit or component of the install dialog: whether it is installed, and the project system of
    /// each of its duct and pipe connections.
    /// </summary>
    public class InstallPluginAhuViewModel : INotifyPropertyChanged
    {
        private readonly InstallViewModel owner;

        public InstallPluginAhuViewModel(InstallViewModel owner, PluginAhu ahu, List<BelviLixProjectSystem> projectSystems)
        {
            this.owner = owner;
            Ahu = ahu;
            Connections = ahu.IsComponent
                ? new List<ConnectionSystemViewModel>()
                : ahu.Connections.Where(c => !c.IsPlug() && c.GetSystemTypeEWA() != EWA_SystemType.Invalid_System_Type &&
                                             c.GetSystemTypeEWA() != EWA_SystemType.Related_AHU)
                    .Select(c => new ConnectionSystemViewModel(owner, c, projectSystems)).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PluginAhu Ahu { get; }
        public string Name => Ahu.IsComponent ? "    " + Ahu.Name : Ahu.Name;
        public List<ConnectionSystemViewModel> Connections { get; }

        /// <summary>
        /// A component goes with its unit and is not chosen on its own.
        /// </summary>
        public bool CanSelect => !Ahu.IsComponent && !owner.IsReadOnly;

        public bool Selected
        {
            get => Ahu.Selected;
            set
            {
                Ahu.Selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                owner.SelectionChanged();
            }
        }
    }

    /// <summary>
    /// A connection of a unit and the project systems it may join: those of its kind (supply, outdoor,
    /// extract, exhaust air; heating or chilled water).
    /// </summary>
    public class ConnectionSystemViewModel : INotifyPropertyChanged
    {
        private readonly InstallViewModel owner;

        public ConnectionSystemViewModel(InstallViewModel owner, AhuConnection connection, List<BelviLixProjectSystem> projectSystems)
        {
            this.owner = owner;
            Connection = connection;
            Systems = projectSystems.Where(s => Fits(connection, s)).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AhuConnection Connection { get; }
        public List<BelviLixProjectSystem> Systems { get; }

        public string Name => string.IsNullOrEmpty(Connection.SystemDescription)
            ? Connection.SystemType + " " + Connection.SystemTypeID
            : Connection.SystemDescription;

        public BelviLixProjectSystem SelectedSystem
        {
            get => Systems.FirstOrDefault(s => !string.IsNullOrEmpty(s.ID) && s.ID == Connection.SystemID);
            set
            {
                Connection.SystemID = value?.ID ?? string.Empty;
                // An opening without a system of the project is not led on: the install closes it with a plug.
                Connection.ConnectionStatus = !string.IsNullOrEmpty(Connection.SystemID);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSystem)));
                owner.SelectionChanged();
            }
        }

        /// <summary>
        /// A duct connection without a system of the project.
        /// </summary>
        public bool IsMissing => Connection.ConnectionType == "duct" && SelectedSystem == null;

        public static bool Fits(AhuConnection connection, BelviLixProjectSystem system)
        {
            switch (connection.GetSystemTypeEWA())
            {
                case EWA_SystemType.Supply:
                    return system.SystemTypeID == MagiDefines.EWA_SystemType.EWAS_Supply || system.SystemTypeID == MagiDefines.EWA_SystemType.SupplyAir;
                case EWA_SystemType.OutdoorAir:
                    return system.SystemTypeID == MagiDefines.EWA_SystemType.EWAS_OutdoorAir || system.SystemTypeID == MagiDefines.EWA_SystemType.OutdoorAir;
                case EWA_SystemType.Extract:
                    return system.SystemTypeID == MagiDefines.EWA_SystemType.EWAS_Extract || system.SystemTypeID == MagiDefines.EWA_SystemType.ExtractAir;
                case EWA_SystemType.Exhaust:
                    return system.SystemTypeID == MagiDefines.EWA_SystemType.EWAS_Exhaust || system.SystemTypeID == MagiDefines.EWA_SystemType.Exhaust;
                case EWA_SystemType.Water_Inlet:
                case EWA_SystemType.Water_Outlet:
                    return system.PipeSystemType == connection.GetPipeSystemType();
            }
            return false;
        }
    }
}
