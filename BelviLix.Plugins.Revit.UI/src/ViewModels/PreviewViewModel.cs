/*
 * Decodes an AHU's base64 geometry model and draws it in plan view onto a WinForms UserControl
 * that the WPF view hosts. The constructor creates the hosting control and a QmdControl built on
 * it. Setting Ahu redraws only after PreviewViewLoaded is true, which the view sets once its host
 * has loaded. UpdatePreview decodes the model through ReadStream, loads it into a C3dGmodel,
 * attaches that to a new C3dGeometry and calls DrawModel, stopping quietly at the first step that
 * fails.
 */
using System;
using System.Windows.Forms;
using Welvidor.WPFAPI.ViewModels;
using BelviLix.Plugins.Application.DorsaNia.Controls;
using BelviLix.Plugins.Models.AHU;
using Qdraw;
using System.IO;

namespace BelviLix.Plugins.Revit.UI.ViewModels
{
    public class PreviewViewModel : VMBase
    {
        public PreviewViewModel()
        {

            PreviewViewLoaded = false;
            hostingUserControl = new UserControl();
            // qmdControl receives this control only here, so assigning GraphicsPreviewControl
            // later changes what the view hosts but not what qmdControl was given.
            qmdControl = new QmdControl(hostingUserControl);
            UpdatePreview();
            
        }

        /// <summary>
        /// Until this is true, assigning Ahu only stores the value without drawing.
        /// </summary>
        public bool PreviewViewLoaded { get; set; }

        /// <summary>
        /// Current Ahu
        /// </summary>
        public PluginAhu Ahu
        {
            get => ahu;
            set
            {
                // Reassigning the same reference skips the redraw.
                if (ahu == value)
                    return;
                ahu = value;
                if(PreviewViewLoaded)
                    UpdatePreview();
            }
        }

        /// <summary>
        /// Graphics preview
        /// </summary>
        public UserControl GraphicsPreviewControl
        {
            get => hostingUserControl;
            set => hostingUserControl = value;
        }

        public bool Dispose()
        {
            try
            {
                // Returns false only if clearing the reference throws.
                GraphicsPreviewControl = null;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }   

        /// <summary>
        /// Update Ahu preview image
        /// </summary>
        public void UpdatePreview()
        {
            // With no AHU or an empty model string there is nothing to draw, and the previous
            // picture stays.
            if (ahu == null || string.IsNullOrEmpty(ahu.GmModel.Model))
                return;

            // The locker is static, so draws from all PreviewViewModel instances run one at a
            // time.
            lock (updatePreviewLocker)
            {
                var gmodel = new C3dGmodel();
                var ms = new MemoryStream();
                // A failed decode returns from inside the lock block, which still releases the
                // lock.
                if (!ReadStream(ref ms, ahu.GmModel.Model))
                    return;

                if (!gmodel.setGmModel(ms))
                    return;

                // A fresh C3dGeometry per update replaces whatever model was drawn before.
                qmdControl.C3dGeometry = new C3dGeometry();
                qmdControl.C3dGeometry.setPictureModel(gmodel);
                qmdControl.DrawModel(viewMode.vmPlan, true);
            }
        }

        /// <summary>
        /// Appends the decoded bytes at the stream's current position and returns false on any
        /// exception, such as malformed base64.
        /// </summary>
        private bool ReadStream(ref MemoryStream ms, string gmModel)
        {
            try
            {
                var infoBytes = Convert.FromBase64String(gmModel);
                ms.Write(infoBytes, 0, infoBytes.Length);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #region private parameters
        private static object updatePreviewLocker = new object();
        private readonly QmdControl qmdControl;
        private UserControl hostingUserControl;
        PluginAhu ahu;
        #endregion
    }
}
