/*
 * View model for an online activation form that keeps a license key as five dash-separated
 * segments. Handlers registered in OnCreate cut each segment to five characters, build the full
 * key from the segments and split a full key back into them, before the form is seeded from
 * Activation.
 */
using System;
using AlveFen.FFrx;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Common.App
{
    public class AppActivationActivateOnlineViewModel : Mvc.RichViewModel
    {
        public string LicenseKey
        {
            get => AsDynamic.LicenseKey;
            set => AsDynamic.LicenseKey = value;
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            MvcViewModel.InjectionHandler injectionHandler = (p, v) =>
            {
                // Null or short values pass unchanged, while longer strings are cut, so "ABCDEFG"
                // becomes "ABCDE".
                if (v == null || (v as string).Length <= 5)
                {
                    return v;
                }

                return (v as string).Substring(0, 5);
            };

            RegisterValueInjection("LicenseKey1", injectionHandler);
            RegisterValueInjection("LicenseKey2", injectionHandler);
            RegisterValueInjection("LicenseKey3", injectionHandler);
            RegisterValueInjection("LicenseKey4", injectionHandler);
            RegisterValueInjection("LicenseKey5", injectionHandler);
            RegisterValueInjection("LicenseKey", (p, v) =>
            {
                // Joins the five segments, so "AAAAA", "BBBBB", "CCCCC", "DDDDD" and "EEEEE" give
                // "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE".
                return ((dynamic)p).LicenseKey1 + "-" + ((dynamic)p).LicenseKey2 + "-" + ((dynamic)p).LicenseKey3 + "-" +
                       ((dynamic)p).LicenseKey4 + "-" + ((dynamic)p).LicenseKey5;
            }, (p, v) =>
            {
                if (v == null)
                {
                    return v;
                }

                string[] splittedCode = (v as string).Split('-');
                // Segment i is written to LicenseKey(i+1), so "AAAAA-BBBBB" fills only the first
                // two fields.
                for (var i = 0; i < splittedCode.Length; i++)
                {
                    this["LicenseKey" + (i + 1)] = splittedCode[i];
                }

                return v;
            });
            
            // Starts from the stored key, with the error and offline options hidden.
            LicenseKey = Activation.LicenseKey;
            AsDynamic.ShowError = false;
            AsDynamic.ShowActivateOffline = false;
        }
    }
}
