/*
 * Describes a page of the product service by its key, name, address and content, and forwards any
 * navigation from the page to the single product service.
 */
using System;
using System.Reflection;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Common.Attributes;
using BFam = System.Reflection.BindingFlags;

namespace AlveFen.Common.App
{
	[Entity]
	public class ProductServicePage
		: IMvcWebController
	{
		[Column]
		public string Key { get; internal set; }
		[Column]
		public string Name { get; internal set; }
		[Column]
		public string URL { get; internal set; }
		[Column]
		public string Content { get; internal set; }

		void IMvcWebController.Navigate(Uri url)
		{
			((IMvcWebController)ProductService.GetInstance()).Navigate(url);
		}
	}
}
