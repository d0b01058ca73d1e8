/*
 * Declares an empty view model class used for the activation error page.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
    public class AppActivationErrorViewModel : RichViewModel
    {
        public AppActivationErrorViewModel()
        {
        }
    }
}
