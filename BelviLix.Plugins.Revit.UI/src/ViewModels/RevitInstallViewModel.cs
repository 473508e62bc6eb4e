/*
 * Extends the shared install view model for Revit by building any missing geometry models for
 * every AHU and its child components from their DXF files, then linking the current selection to a
 * preview. For each item without a model, DxfService reads the DXF from the application temp path
 * and, on success, stores the node count and model string. A failed conversion leaves that item
 * unchanged. The constructor then creates a PreviewViewModel and assigns the current AHU through
 * the hiding property so the preview receives it.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins.Revit.UI.Views;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Application.DorsaNia.Controls;

namespace BelviLix.Plugins.Revit.UI.ViewModels
{
    public class RevitInstallViewModel : InstallViewModel
    {
        public RevitInstallViewModel(List<BelviLixProjectSystem> belviLixProjectSystem, AhuProject project, 
            InstallViewMode mode, bool validateSystems = true)
            : base(PluginPlatform.Revit, belviLixProjectSystem, project, mode, validateSystems, true)
        {
            // One DxfService and one pair of nNodes/model locals serve every item, so values from
            // an earlier call remain in them, but they are written to an item only when
            // CreateGmModel succeeds.
            var dxfService = new DxfService();

            int nNodes = 0;
            string model = null;

            foreach (var ahu in project.Ahus)
            {
                if(!ahu.GmModelExists)
                {
                    dxfService.DxfFileName = CustomerSpecificData.GetApplicationTempFilePath(ahu.DxfFileName);

                    if (dxfService.CreateGmModel(ref nNodes, ref model))
                    {
                        ahu.GmModel.nNodes = nNodes;
                        ahu.GmModel.Model = model;
                    }
                }
                
                // Child components are handled even when their parent AHU already had a model.
                foreach (var subAge in ahu.Childs)
                {
                    if(subAge.GmModelExists)
                        continue;
                
                    dxfService.DxfFileName = CustomerSpecificData.GetApplicationTempFilePath(subAge.DxfFileName);

                    if (dxfService.CreateGmModel(ref nNodes, ref model))
                    {
                        subAge.GmModel.nNodes = nNodes;
                        subAge.GmModel.Model = model;
                    }
                }
            }

            // The preview must exist before the next line, because the setter dereferences
            // PreviewViewModel.
            PreviewViewModel = new PreviewViewModel();
            // Routes the base value through the new setter to hand it to the preview, and drawing
            // waits until the view has loaded.
            CurrentAhuOrComponent = base.CurrentAhuOrComponent;
        }
        /// <summary>
        /// Because this hides the base property with new, assignments made through an
        /// InstallViewModel reference reach the base setter and skip the preview update.
        /// </summary>
        public new PluginAhu CurrentAhuOrComponent
        {
            get => base.CurrentAhuOrComponent;
            set
            {
                base.CurrentAhuOrComponent = value;
                PreviewViewModel.Ahu = value;
            }
        }
        
        public PreviewViewModel PreviewViewModel { get; set; }
        public bool Dispose()
        {
            try
            {
                // Returns false only if the preview's Dispose throws.
                PreviewViewModel?.Dispose();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
