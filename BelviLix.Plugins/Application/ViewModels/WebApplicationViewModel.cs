using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// What the plug-in hands the dimensioning software's web application: the unit's airflows and
    /// pressure drops, the action (open a saved unit or start a new one) and where the selection is
    /// downloaded; and, after the run, the selection text that came back.
    /// </summary>
    public class WebApplicationViewModel
    {
        public string Address { get; set; }
        public string LogOutAddress { get; set; }
        public string DownloadUri { get; set; }
        public string DownloadingResults { get; set; }
        public string SpecialName { get; set; }
        public string SpecialValue { get; set; }
        public string AirFlowSupply_ls { get; set; }
        public string AirFlowExtract_ls { get; set; }
        public string PressureDropSupply_Pa { get; set; }
        public string PressureDropExtract_Pa { get; set; }
        public string PressureDropOutdoor_Pa { get; set; }
        public string PressureDropExhaust_Pa { get; set; }
        public string PostAction { get; set; }
        public string ProjectID { get; set; }
        public string AhuID { get; set; }

        /// <summary>
        /// The values as form data (name=value&amp;…, URL-encoded, UTF-8); empty values are left out
        /// unless includeEmpty. The special name and value go last.
        /// </summary>
        public byte[] GetPostData(bool includeEmpty)
        {
            var fields = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("airFlowSupply", AirFlowSupply_ls),
                new KeyValuePair<string, string>("airFlowExtract", AirFlowExtract_ls),
                new KeyValuePair<string, string>("pressureDropSupply", PressureDropSupply_Pa),
                new KeyValuePair<string, string>("pressureDropExtract", PressureDropExtract_Pa),
                new KeyValuePair<string, string>("pressureDropOutdoor", PressureDropOutdoor_Pa),
                new KeyValuePair<string, string>("pressureDropExhaust", PressureDropExhaust_Pa),
                new KeyValuePair<string, string>("postAction", PostAction),
                new KeyValuePair<string, string>("projectId", ProjectID),
                new KeyValuePair<string, string>("ahuId", AhuID),
                new KeyValuePair<string, string>("downloadUri", DownloadUri)
            };
            if (!string.IsNullOrEmpty(SpecialName))
                fields.Add(new KeyValuePair<string, string>(SpecialName, SpecialValue));
            var query = string.Join("&", fields.Where(f => includeEmpty || !string.IsNullOrEmpty(f.Value))
                .Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? string.Empty)));
            return Encoding.UTF8.GetBytes(query);
        }
    }
}
