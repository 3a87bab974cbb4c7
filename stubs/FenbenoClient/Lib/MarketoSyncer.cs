// Stand-in for the product maker's marketing-activity client. The marketing service is not
// rebuilt: this plain stand-in sends nothing.
namespace Prism.FenbenoClient.Lib
{
    public static class MarketoSyncer
    {
        /// <summary>
        /// Would record the activity for the e-mail address; sends nothing here.
        /// </summary>
        public static void TriggerActivity(string email, string activityId, bool wait)
        {
        }
    }
}
