// Stand-in for the SharePoint object model: the feature and list event receivers that the host
// calls, and what it hands them.
namespace Microsoft.SharePoint
{
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature
    {
        /// <summary>
        /// What the feature is activated on: the SPSite of a site-scoped feature.
        /// </summary>
        public object Parent { get; set; }
    }

    public abstract class SPListEventReceiver
    {
        public virtual void ListAdded(SPListEventProperties properties)
        {
        }
    }

    public class SPListEventProperties
    {
        public SPList List { get; set; }
    }
}
