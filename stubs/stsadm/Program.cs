// Stand-in for the SharePoint host's part, not SharePoint itself: stsadm's feature operations
// call a feature receiver, and runjobs runs every timer job definition of the farm once, as the
// timer service would. The farm is $SP_HIVE/farm.xml.
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Stsadm
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      switch (args.Length == 0 ? string.Empty : args[0])
      {
        case "activatefeature":
          Receiver(args[1]).FeatureActivated(new SPFeatureReceiverProperties());
          return 0;
        case "deactivatefeature":
          Receiver(args[1]).FeatureDeactivating(new SPFeatureReceiverProperties());
          return 0;
        case "uninstallfeature":
          Receiver(args[1]).FeatureUninstalling(new SPFeatureReceiverProperties());
          return 0;
        case "runjobs":
          foreach (SPJobDefinition job in SPFarm.Local.TimerService.JobDefinitions)
          {
            Console.WriteLine("Running {0}", job.DisplayName);
            job.Execute(Guid.NewGuid());
          }
          return 0;
        default:
          Console.WriteLine("Usage: stsadm.exe activatefeature|deactivatefeature|uninstallfeature <receiver type> | runjobs");
          return 1;
      }
    }

    private static SPFeatureReceiver Receiver(string typeName)
    {
      return (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(typeName, true));
    }
  }
}
