/*
 * Backs an offline activation form: the license, random and identification keys are read from the
 * parent activation model, while the activation key is edited as five parts and joined with
 * hyphens. Values live in the dynamic bag, and the last step of OnCreate seeds the key from the
 * stored activation.
 */
using System;
using AlveFen.FFrx.Mvc;
using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
	public class AppActivationActivateOfflineViewModel : RichViewModel
    {
		public AppActivationViewModel Parent => (AppActivationViewModel)base.Parent;

		public string LicenseKey
		{
			get => AsDynamic.LicenseKey;
			set => AsDynamic.LicenseKey = value;
		}

		public string LicenseOwner
		{
			get => AsDynamic.LicenseOwner;
			set => AsDynamic.LicenseOwner = value;
		}

		public string ActivationKey
		{
			get => AsDynamic.ActivationKey;
			set => AsDynamic.ActivationKey = value;
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			base.RegisterValueInjection("LicenseKey", (p, v) => Parent.ActivateOnlineViewModel.AsDynamic.LicenseKey);
			base.RegisterValueInjection("RandomKey", (p, v) => Parent.AsDynamic.RandomKey);
			base.RegisterValueInjection("IdentificationKey", (p, v) => Parent.AsDynamic.IdentificationKey);
			// A null part, or one of five characters or fewer, passes unchanged; a longer one is
			// cut, so "ABCDEFG" becomes "ABCDE".
			base.RegisterValueInjection("ActivationKey1", (p, v) => (v == null || ((string)v).Length <= 5) ? v : ((string)v).Substring(0, 5));
			base.RegisterValueInjection("ActivationKey2", (p, v) => (v == null || ((string)v).Length <= 5) ? v : ((string)v).Substring(0, 5));
			base.RegisterValueInjection("ActivationKey3", (p, v) => (v == null || ((string)v).Length <= 5) ? v : ((string)v).Substring(0, 5));
			base.RegisterValueInjection("ActivationKey4", (p, v) => (v == null || ((string)v).Length <= 5) ? v : ((string)v).Substring(0, 5));
			base.RegisterValueInjection("ActivationKey5", (p, v) => (v == null || ((string)v).Length <= 5) ? v : ((string)v).Substring(0, 5));
			// Reading joins the five parts into "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE"; writing splits on
			// '-' and stores each piece in the matching numbered part, with null treated as an
			// empty string.
			base.RegisterValueInjection("ActivationKey", (p, v) => ((dynamic)p).ActivationKey1 + "-" + ((dynamic)p).ActivationKey2 + "-" + ((dynamic)p).ActivationKey3 + "-" + ((dynamic)p).ActivationKey4 + "-" + ((dynamic)p).ActivationKey5, (p, v) =>
			{
				string[] key = ((string)v ?? "").Split('-');
				for (int i = 0; i < key.Length; i++)
					this["ActivationKey" + (i + 1)] = key[i];
				return v;
			});

			// Placed after the registrations, so this assignment meets the ActivationKey handlers
			// above.
			ActivationKey = RichViewModel.Activation.ActivationKey;
		}
	}
}
