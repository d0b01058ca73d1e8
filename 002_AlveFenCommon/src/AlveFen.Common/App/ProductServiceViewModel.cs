using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The view model of the product service's pages (shown on the about page).
    /// </summary>
    public class ProductServiceViewModel : RichViewModel
    {
        private static ProductServiceViewModel instance;

        private ProductServiceViewModel()
            : base("ProductService")
        {
            // The observable is the ProductService singleton, set before OnCreate runs.
            Observable = ProductService.GetInstance();
            OnCreate();
        }

        public static ProductServiceViewModel GetInstance()
        {
            // Created on the first call and reused afterwards.
            return instance ?? (instance = new ProductServiceViewModel());
        }
    }
}
