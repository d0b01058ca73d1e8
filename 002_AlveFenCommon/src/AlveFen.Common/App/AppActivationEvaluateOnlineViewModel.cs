/*
 * Declares a view model with no members beyond those inherited from RichViewModel.
 */
using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
    public class AppActivationEvaluateOnlineViewModel:RichViewModel
    {
        public AppActivationEvaluateOnlineViewModel()
        {
        }
    }
}
