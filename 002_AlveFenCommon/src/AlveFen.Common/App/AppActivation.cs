/*
 * Decides whether the product may run and which features it offers, by checking vendor keys
 * against an HMAC-SHA256 keyed by the product's private key. Offline, the user enters a key made
 * for this computer's identification and random keys. Online, RequestOnline fetches that key from
 * ProductService, and it then passes through the same private Activate or Evaluate check. A passed
 * check fills the licence properties and, except while restoring, writes them through Store to the
 * Activation configuration section, which ActivateFromConfiguration reads back later. RandomKey is
 * part of every signature, so it must hold the stored value while a stored key is checked.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AlveFen.FFrx.Persistence.Config;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The product's licence: activated, evaluation or freeware state, checked offline against the product's
    /// private key and obtained online through the <see cref="ProductService"/>.
    /// Keys are five groups of five characters ("ABCDE-FGHJK-..."). An activation key signs the licence key,
    /// the identification key of this computer, the random key and the licensed features; an evaluation key
    /// carries its last day and signs it with the identification and random keys. A product built with the
    /// placeholder private key knows no private key and accepts no key.
    /// </summary>
    public class AppActivation
    {
        /// <summary>
        /// 32 characters. FormatKey maps each byte with b % 32, IsKey accepts only these
        /// characters, and the evaluation key's last day is read as a base-32 number in this
        /// alphabet.
        /// </summary>
        private const string KeyAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const string PrivateKeyPlaceholder = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
        private const string ConfigSectionName = "Activation";
        private const int ReActivationDays = 30;
        /// <summary>
        /// Day zero for the evaluation key's first group: "AAABC" is 0*32^4+0*32^3+0*32^2+1*32+2 =
        /// 34 days after this.
        /// </summary>
        private static readonly DateTime KeyEpoch = new DateTime(2000, 1, 1);

        private readonly string privateKey;
        private readonly string[] features;
        private readonly int licenseVersion;
        /// <summary>
        /// Holds the feature set that Activate matched, as features joined by '-'. Empty means no
        /// licensed feature, and Reset empties it.
        /// </summary>
        private string activatedFeatures = "";

        public AppActivation(string privateKey, string[] features, int copyrightYearFrom, int copyrightYearTo, int licenseVersion = 0)
        {
            this.privateKey = privateKey;
            this.features = features ?? new string[0];
            this.licenseVersion = licenseVersion;
            ProductCopyrightYearFrom = copyrightYearFrom;
            ProductCopyrightYearTo = copyrightYearTo;
            // Takes the first 25 bytes of a SHA-256 over machine name, platform and processor
            // count, so the same computer yields the same key in every run while those three stay
            // unchanged.
            IdentificationKey = FormatKey(SHA256.HashData(Encoding.UTF8.GetBytes(
                Environment.MachineName + "|" + Environment.OSVersion.Platform + "|" + Environment.ProcessorCount)), 25);
            // A new random key for each instance, so a key signed for another instance's random
            // key does not verify unless ActivateFromConfiguration restores the stored one.
            RandomKey = FormatKey(RandomNumberGenerator.GetBytes(25), 25);
            // A freeware build counts as activated from the start; any other build waits for a
            // passed key check.
            IsActivated = IsFreeware;
        }

        public int ProductCopyrightYearFrom { get; }

        public int ProductCopyrightYearTo { get; }

        public bool IsFreeware => string.IsNullOrEmpty(privateKey);

        public bool IsActivated { get; private set; }

        public bool IsEvaluation { get; private set; }

        /// <summary>An online activation, renewed online from time to time.</summary>
        public bool IsLongTermActivation { get; private set; }

        /// <summary>
        /// With an activation date D, this turns true from D+31 onward, because D+30 must lie
        /// before today.
        /// </summary>
        public bool RequiresReActivation => IsLongTermActivation && ActivationDate.AddDays(ReActivationDays) < DateTime.Today;

        public DateTime ActivationDate { get; private set; }

        public Version CLRVersionRequired => new Version(4, 0);

        public bool CLRVersionConflict => Environment.Version < CLRVersionRequired;

        /// <summary>Why the last activation or evaluation was refused.</summary>
        public AppActivationErrorKey ErrorKey { get; private set; }

        public string LicenseKey { get; private set; }

        public string LicenseOwner { get; private set; }

        public string ActivationKey { get; private set; }

        public string EvaluationKey { get; private set; }

        /// <summary>Identifies this computer.</summary>
        public string IdentificationKey { get; }

        /// <summary>Chosen anew for each activation, so that an activation key serves once.</summary>
        public string RandomKey { get; private set; }

        public string OfflineActivationURL => "service/activate-offline/?identification_key=" + IdentificationKey + "&random_key=" + RandomKey;

        public string OfflineEvaluationURL => "service/evaluate-offline/?identification_key=" + IdentificationKey + "&random_key=" + RandomKey;

        public bool ContainsActivatedFeature(string feature)
        {
            // && binds tighter than ||, so an evaluation grants only features the product
            // declares, while freeware grants any name.
            if (IsFreeware || IsEvaluation && features.Contains(feature))
                return true;
            // An activated licence with an empty feature set grants nothing, even though it is
            // activated.
            return IsActivated && activatedFeatures != "" && AppActivationFeature.ParseList(activatedFeatures).Any(f => f.Name == feature);
        }

        /// <summary>Offline activation with the activation key that the vendor gave for this computer's keys.</summary>
        public bool Activate(string licenseKey, string licenseOwner, string activationKey)
        {
            return Activate(licenseKey, licenseOwner, activationKey, false, DateTime.Today, true);
        }

        /// <summary>Offline evaluation with the evaluation key that the vendor gave for this computer's keys.</summary>
        public bool Evaluate(string evaluationKey, string licenseOwner)
        {
            return Evaluate(evaluationKey, licenseOwner, true);
        }

        public bool ActivateOnline(string licenseKey)
        {
            // Trim and upper-case first, because IsKey rejects lower-case letters and surrounding
            // spaces.
            licenseKey = NormalizeKey(licenseKey);
            if (!IsKey(licenseKey))
                return Refuse(AppActivationErrorKey.invalid_licensekey);
            if (!RequestOnline("service/activate-online/", "license_key=" + licenseKey, out var answer))
                return false;
            return Activate(licenseKey, answer.Length > 1 ? answer[1] : "", answer[0], true, DateTime.Today, true);
        }

        public bool EvaluateOnline()
        {
            if (!RequestOnline("service/evaluate-online/", "", out var answer))
                return false;
            return Evaluate(answer[0], answer.Length > 1 ? answer[1] : "", true);
        }

        /// <summary>Restores a stored activation or evaluation; the stored keys pass the same checks.</summary>
        public void ActivateFromConfiguration(ConfigScope scope)
        {
            // All means the global scope first, then the user scope; the first stored key that
            // passes wins.
            var scopes = scope == ConfigScope.All ? new[] { ConfigScope.Global, ConfigScope.User } : new[] { scope };
            foreach (var s in scopes)
            {
                var config = AppController.GetInstance().Configuration;
                // When the configuration is an IConfig, it is switched to scope s for reading;
                // otherwise the same configuration is read for each scope.
                var section = ((config as IConfig)?.ChangeTo(s, ConfigPermission.Read) ?? config).GetSection(ConfigSectionName);
                var randomKey = section.ReadStringValue("RandomKey", "");
                if (randomKey == "")
                    continue;
                var previousRandomKey = RandomKey;
                // The stored keys were signed with the stored random key, so it must replace the
                // current one before the check.
                RandomKey = randomKey;
                var evaluationKey = section.ReadStringValue("EvaluationKey", "");
                // store is false, so a restored licence is not written back. An unreadable
                // ActivationDate becomes DateTime.MinValue, which makes a long-term licence
                // require re-activation at once.
                var restored = evaluationKey != ""
                    ? Evaluate(evaluationKey, section.ReadStringValue("LicenseOwner", ""), false)
                    : Activate(section.ReadStringValue("LicenseKey", ""), section.ReadStringValue("LicenseOwner", ""), section.ReadStringValue("ActivationKey", ""),
                        section.ReadIntValue("LongTerm") != 0, ParseDate(section.ReadStringValue("ActivationDate", "")), false);
                if (restored)
                    return;
                // On failure the previous random key comes back, so the next scope and the offline
                // URLs use it again.
                RandomKey = previousRandomKey;
            }
        }

        /// <summary>Gives up the activation; with deleteStored also the stored one.</summary>
        public void Reset(bool deleteStored)
        {
            IsActivated = IsFreeware;
            IsEvaluation = false;
            IsLongTermActivation = false;
            LicenseKey = LicenseOwner = ActivationKey = EvaluationKey = null;
            activatedFeatures = "";
            // A new random key means the old activation key no longer verifies in this instance.
            RandomKey = FormatKey(RandomNumberGenerator.GetBytes(25), 25);
            if (deleteStored)
                AppController.GetInstance().Configuration.DeleteSection(ConfigSectionName);
        }

        public void ShowMessageNoEvaluationFeature()
        {
            var ui = AppController.GetInstance().UIMediator;
            ui.ShowMessage(ui.GetResourceString("Label_Activation"), ui.GetResourceString("Message_Activation_NoFeatureE_Message"), MessageType.Information);
        }

        public void ShowMessageNoLicensedFeature(string feature)
        {
            var ui = AppController.GetInstance().UIMediator;
            ui.ShowMessage(ui.GetResourceString("Label_Activation"), string.Format(ui.GetResourceString("Message_Activation_NoFeatureL_Message", "{0}"), feature), MessageType.Information);
        }

        private bool Activate(string licenseKey, string licenseOwner, string activationKey, bool longTerm, DateTime activationDate, bool store)
        {
            licenseKey = NormalizeKey(licenseKey);
            activationKey = NormalizeKey(activationKey);
            if (!IsKey(licenseKey))
                return Refuse(AppActivationErrorKey.invalid_licensekey);
            if (!CheckPrivateKey())
                return false;
            // The licence key checks itself. Characters 0–22 are the first four groups with their
            // dashes, index 23 is a dash, and the last group (24–28) must equal the 5-byte
            // signature of "L|" plus those 23 characters.
            if (FormatKey(Sign("L|" + licenseKey.Substring(0, 23), 5)) != licenseKey.Substring(24))
                return Refuse(AppActivationErrorKey.unknown_license_key);
            // Tries each feature set, largest first, and the first set whose 25-byte signature
            // equals the activation key becomes the licensed set. Because the signature covers
            // IdentificationKey and RandomKey, the key fits only this computer and this random
            // key.
            var licensed = FeatureSets().FirstOrDefault(set =>
                FormatKey(Sign(string.Join("|", "A", licenseVersion, licenseKey, IdentificationKey, RandomKey, set), 25)) == activationKey);
            if (licensed == null)
                return Refuse(AppActivationErrorKey.activation);
            IsActivated = true;
            IsEvaluation = false;
            IsLongTermActivation = longTerm;
            ActivationDate = activationDate;
            LicenseKey = licenseKey;
            LicenseOwner = licenseOwner;
            ActivationKey = activationKey;
            EvaluationKey = null;
            activatedFeatures = licensed;
            ErrorKey = AppActivationErrorKey.none;
            // When storing, a Store failure makes the call return false, yet the licence set above
            // stays in effect in memory.
            return !store || Store();
        }

        private bool Evaluate(string evaluationKey, string licenseOwner, bool store)
        {
            evaluationKey = NormalizeKey(evaluationKey);
            if (!IsKey(evaluationKey))
                return Refuse(AppActivationErrorKey.evaluation);
            if (!CheckPrivateKey())
                return false;
            // The first group is the last day. The remaining 23 characters are a 20-byte
            // signature, formatted as four groups, over the same identification and random keys.
            var lastDay = evaluationKey.Substring(0, 5);
            if (FormatKey(Sign(string.Join("|", "E", licenseVersion, IdentificationKey, RandomKey, lastDay), 20)) != evaluationKey.Substring(6))
                return Refuse(AppActivationErrorKey.evaluation);
            // Reads the last day as a base-32 number of days after KeyEpoch. The key still works
            // on that day and is refused from the next day on.
            if (KeyEpoch.AddDays(lastDay.Aggregate(0, (days, c) => days * KeyAlphabet.Length + KeyAlphabet.IndexOf(c))) < DateTime.Today)
                return Refuse(AppActivationErrorKey.evaluation_time_elapsed);
            IsActivated = true;
            IsEvaluation = true;
            IsLongTermActivation = false;
            LicenseOwner = licenseOwner;
            ActivationKey = null;
            EvaluationKey = evaluationKey;
            ErrorKey = AppActivationErrorKey.none;
            return !store || Store();
        }

        private bool CheckPrivateKey()
        {
            if (!IsKey(privateKey))
                return Refuse(AppActivationErrorKey.invalid_private_key);
            if (privateKey == PrivateKeyPlaceholder)
                return Refuse(AppActivationErrorKey.unknown_private_key);
            return true;
        }

        private bool RequestOnline(string relativeUrl, string data, out string[] answer)
        {
            answer = null;
            string content;
            try
            {
                content = ProductService.RequestOnlineContent(relativeUrl,
                    (data == "" ? "" : data + "&") + "product=" + Uri.EscapeDataString(AppController.GetInstance().AppName) +
                    "&license_version=" + licenseVersion + "&identification_key=" + IdentificationKey + "&random_key=" + RandomKey,
                    true, 20000);
            }
            catch (Exception)
            {
                return Refuse(AppActivationErrorKey.service);
            }
            answer = content.Trim().Split('\n').Select(line => line.Trim()).ToArray();
            if (IsKey(NormalizeKey(answer[0])))
                return true;
            return Refuse(Enum.TryParse(answer[0], out AppActivationErrorKey error) ? error : AppActivationErrorKey.unknown);
        }

        private bool Store()
        {
            try
            {
                var section = AppController.GetInstance().Configuration.GetSection(ConfigSectionName);
                section.WriteValue("RandomKey", RandomKey);
                section.WriteValue("LicenseKey", LicenseKey ?? "");
                section.WriteValue("LicenseOwner", LicenseOwner ?? "");
                section.WriteValue("ActivationKey", ActivationKey ?? "");
                section.WriteValue("EvaluationKey", EvaluationKey ?? "");
                section.WriteValue("LongTerm", IsLongTermActivation ? 1 : 0);
                // Written in the same invariant yyyy-MM-dd form that ParseDate reads back.
                section.WriteValue("ActivationDate", ActivationDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            catch (ConfigPermissionException)
            {
                ErrorKey = AppActivationErrorKey.registry_permission;
                return false;
            }
            return true;
        }

        private bool Refuse(AppActivationErrorKey errorKey)
        {
            ErrorKey = errorKey;
            return false;
        }

        /// <summary>The feature lists a licence can hold: every subset of the product's features ("CUTTING", "", ...).</summary>
        private string[] FeatureSets()
        {
            // With features {X, Y} the masks 0–3 give "", "X", "Y" and "X-Y". After sorting by
            // length this becomes "X-Y", "X", "Y", "": equal lengths keep mask order and the empty
            // set comes last. With no features only "" remains.
            return Enumerable.Range(0, 1 << features.Length)
                .Select(mask => string.Join("-", features.Where((f, i) => (mask & (1 << i)) != 0)))
                .OrderByDescending(set => set.Length)
                .ToArray();
        }

        private byte[] Sign(string data, int length)
        {
            // The UTF-8 bytes of the private key form the HMAC key, and the 32-byte hash is cut to
            // length bytes, so length must not exceed 32.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(privateKey)))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Take(length).ToArray();
        }

        private static DateTime ParseDate(string text)
        {
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
        }

        private static string NormalizeKey(string key)
        {
            return (key ?? "").Trim().ToUpperInvariant();
        }

        private static bool IsKey(string key)
        {
            // A key has 29 characters: positions 5, 11, 17 and 23 (i % 6 == 5) must be '-', and
            // all others must be in KeyAlphabet.
            return key != null && key.Length == 29 && key.Select((c, i) => i % 6 == 5 ? c == '-' : KeyAlphabet.IndexOf(c) >= 0).All(ok => ok);
        }

        /// <summary>Characters of the key alphabet for the bytes, in groups of five.</summary>
        private static string FormatKey(byte[] bytes, int length = -1)
        {
            // Byte 200 becomes KeyAlphabet[200 % 32] = 'J'. When length is given, only that many
            // leading bytes are used.
            var chars = bytes.Take(length < 0 ? bytes.Length : length).Select(b => KeyAlphabet[b % KeyAlphabet.Length]).ToArray();
            // Groups of five are joined with '-': 25 characters give 5 groups (29 characters), 20
            // give 4 groups (23), and 5 give a single group with no dash.
            return string.Join("-", Enumerable.Range(0, (chars.Length + 4) / 5).Select(g => new string(chars.Skip(g * 5).Take(5).ToArray())));
        }
    }
}
