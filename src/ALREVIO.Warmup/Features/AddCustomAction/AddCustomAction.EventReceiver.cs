using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace ALREVIO.Warmup.Features.AddCustomAction
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("94e88b26-744a-4581-ba94-f2dd5b66d80b")]
    public class AddCustomActionEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // add the custom action feature to the central administration root site
            SPFeatureCollection features = SPAdministrationWebApplication.Local.Sites[0].Features;
            // Checked first so that activating again leaves an already active custom action
            // feature as it is.
            if (features[Constants.CustomActionFeatureId] == null)
            {
                features.Add(Constants.CustomActionFeatureId);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // remove the custom action feature from the central administration root site
            SPFeatureCollection features = SPAdministrationWebApplication.Local.Sites[0].Features;
            if (features[Constants.CustomActionFeatureId] != null)
            {
                features.Remove(Constants.CustomActionFeatureId);
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // Uninstalling repeats the deactivation cleanup so the custom action feature is
            // removed from the central administration site. The null check makes a second removal
            // do nothing.
            FeatureDeactivating(properties);
        }
    }
}
