/*
 * Translates interface text codes into the current language and formats power and emission
 * quantities with scaled units. Translation tables map a form (namespace) to a dictionary of code
 * and text. InitLanguage builds them under a lock, either from the database or from SQL INSERT
 * text held in the settings, and an XML language file from the langs folder may then replace them.
 * An English table is built on first use and serves as the fallback. T is the main entry: it
 * strips the brace marker, triggers InitLanguage when needed, looks up the code and applies
 * currency, temperature and RTF substitutions. Further static helpers list cultures, currencies
 * and countries, and all language state sits in static fields shared by every caller.
 */
namespace Valnelix.Core {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.Win32;
    using Valnelix.Dal;
    using Valnelix.Debug;
    using Valnelix.Util;
    using System.Text.RegularExpressions;
    using System.IO;
    using Valnelix.Net;
    using Valnelix.Settings;
    using System.Xml;
    using Valnelix.Core.Resources;
    using Valnelix.Utils;

    /// <summary>
    /// Static translation service; its state lives in static fields, so every caller shares one
    /// loaded language and one current form dictionary.
    /// </summary>
    public class PWTranslate {
        /// <summary>
        /// Lowercased language codes; set to null whenever the tables are rebuilt, then refilled
        /// from the translation source plus any language_*.xml files.
        /// </summary>
        private static List<string> _supportedLanguages;
        /// <summary>
        /// English dictionary for the form that was current when the English table was first built.
        /// </summary>
        public static Dictionary<string, string> _englishtranslation;
        /// <summary>
        /// Dictionary of the current form in the current language, chosen by InitLanguage; null or
        /// empty makes T initialise again.
        /// </summary>
        public static Dictionary<string, string> _translation;
        /// <summary>
        /// Form whose dictionary is held in _translation; passing a different form to T triggers
        /// InitLanguage.
        /// </summary>
        public static string _lastTranslationForm;
        /// <summary>
        /// Lowercased neutral culture name mapped to its native name, filled once by GetLanguages.
        /// </summary>
        private static Dictionary<string, string> _languages = new Dictionary<string, string>();
        /// <summary>
        /// Currency symbol mapped to itself, used as a set of the symbols seen among specific
        /// cultures.
        /// </summary>
        private static Dictionary<string, string> _currencies = new Dictionary<string, string>();
        // See http://en.wikipedia.org/wiki/International_currency_symbol
        private static string _supportedCurrencies = "|€|$|£|￥|NAƒ|Afl|₪|kr|₩|zł|lei|р.|k|Lek|YTL|Rs|Rp|грн.|SIT|Ls|Lt|₫|man.|ден.|R|Lari|T|сом|S|su'm|SFr.|Din.|CHF|лв|Ft|";
        /// <summary>
        /// English form-to-code-to-text table, the fallback for lookups missing in the current
        /// language.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _englishtranslationtable = null;
        /// <summary>
        /// Current language table: form name to a dictionary of code and translated text.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _translationtable = null;
        /// <summary>
        /// Guards InitLanguage; C# lock is reentrant, so the method's recursive calls on the same
        /// thread do not block.
        /// </summary>
        private static object _translationLock = new object();
        /// <summary>
        /// Records whether _translationtable came from the database, so T can drop the tables when
        /// PWCore.UseDbForTranslations changes.
        /// </summary>
        private static bool _translationSourceIsDB = false;

        #region Public methods

        /// <summary>
        /// Translates a code with the empty form name, which T maps to MainForm.
        /// </summary>
        public static string T(string code) {
            return T("", code);
        }
        /// <summary>
        /// Same as the three-argument overload with the unit "W".
        /// </summary>
        public static string Usage(double usage, out double scaledvalue) {
            return Usage(usage, out scaledvalue, "W");
        }
        /// <summary>
        /// Picks a decimal prefix from the magnitude and returns the unit text, with the scaled
        /// value rounded to two decimals. Math.Abs lets negative values scale the same way while
        /// keeping their sign. For example 2500000 gives "MW" and 2.5, while 999 stays plain "W"
        /// because every threshold is a strict greater-than.
        /// </summary>
        public static string Usage(double usage, out double scaledvalue, string unit) {
            var v = Math.Abs(usage);
            if (v > 999999999.0) {
                scaledvalue = Math.Round(usage / 1000000000.0, 2);
                return "G" + unit;
            } else if (v > 999999) {
                scaledvalue = Math.Round(usage / 1000000.0, 2);
                return "M" + unit;
            } else if (v > 999) {
                scaledvalue = Math.Round(usage / 1000.0, 2);
                return "k" + unit;
            }
            scaledvalue = Math.Round(usage, 2);
            return unit;
        }
        /// <summary>
        /// Formats a wattage through translatable format strings: the outer braces mark the text
        /// for T, which strips them and leaves a composite format such as "{0:0.00} kW". For
        /// example 1500 becomes "1.50 kW" when the translation keeps the English pattern. Values
        /// from 10 to 999 use the default number format, and smaller ones keep at most one decimal,
        /// so 7 gives "7 W".
        /// </summary>
        public static string UsageW(double usage) {
            var v = Math.Abs(usage);
            if (v > 999999999.0) {
                return string.Format(PWTranslate.T("{{0:0.00} GW}"), usage / 1000000000.0);
            } else if (v > 999999) {
                return string.Format(PWTranslate.T("{{0:0.00} MW}"), usage / 1000000.0);
            } else if (v > 999) {
                return string.Format(PWTranslate.T("{{0:0.00} kW}"), usage / 1000.0);
            } else if (v > 9) {
                return string.Format(PWTranslate.T("{{0} W}"), usage);
            }
            return string.Format(PWTranslate.T("{{0:0.#} W}"), usage);
        }
        /// <summary>
        /// Scales kilograms to tonnes or kilotonnes, rounds to two decimals and returns the unit
        /// text with the suffix appended; for example 2500 gives "Ton" plus unit and a scaled value
        /// of 2.5.
        /// </summary>
        public static string Emission(double emission, out double scaledvalue, string unit) {
            if (emission > 999999) {
                scaledvalue = Math.Round(emission / 1000000.0, 2);
                return "kTon" + unit;
            } else if (emission > 999) {
                scaledvalue = Math.Round(emission / 1000.0, 2);
                return "Ton" + unit;
            }
            scaledvalue = Math.Round(emission, 2);
            return "kg" + unit;
        }
        /// <summary>
        /// Translates with the default form, then fills the placeholders with string.Format.
        /// </summary>
        public static string F(string code, params object[] arg) {
            return string.Format(PWTranslate.T("", code), arg);
        }
        /// <summary>
        /// Translates in the given form, then formats; a translation that refers to more
        /// placeholders than arg supplies makes string.Format throw.
        /// </summary>
        public static string T(string formName, string code, params object[] arg) {
            return string.Format(PWTranslate.T(formName, code), arg);
        }
        /// <summary>
        /// Drops only the current form dictionary while the tables stay, so the next T call
        /// reselects the form in InitLanguage without rebuilding anything.
        /// </summary>
        public static void Clear() {
            _translation = null;
        }
        /// <summary>
        /// Writes the current dictionary to the application strings file, one "key|=|value|\n|"
        /// record per entry, so ReadLanguageFile can restore it. Nothing is written when the file
        /// already exists, and any failure, including a null _translation, is swallowed.
        /// </summary>
        public static void DumpLanguageFile() {
            try {
                FileInfo defLanguageFile = PWApplication.Paths.ApplicationStringsFile;
                if (!defLanguageFile.Exists) {
                    FileStream defLanguageStream = defLanguageFile.OpenWrite();
                    // Stores language and form as pseudo-entries inside the live dictionary so the
                    // file alone can restore both; they remain in _translation afterwards.
                    _translation["_Language_"] = PWSettings.Language;
                    _translation["_Form_"] = _lastTranslationForm;
                    foreach (KeyValuePair<string, string> item in _translation) {
                        PWFile.WriteUTFString(defLanguageStream, item.Key + "|=|" + item.Value + "|\n|");
                    }
                    defLanguageStream.Close();
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Loads the dictionary written by DumpLanguageFile into _translation and restores language
        /// and form from its pseudo-entries, so T skips InitLanguage while the same form is
        /// requested. Returns true only when the file held a _Language_ entry; a missing file or
        /// any error returns false.
        /// </summary>
        public static bool ReadLanguageFile() {
            try {
                FileInfo defLanguageFile = PWApplication.Paths.ApplicationStringsFile;
                if (defLanguageFile.Exists) {
                    _translation = new Dictionary<string, string>();
                    FileStream defLanguageStream = defLanguageFile.OpenRead();
                    byte[] buf = new byte[defLanguageFile.Length];
                    defLanguageStream.Read(buf, 0, (int)defLanguageFile.Length);
                    string defLanguageString = PWBin.ByteArrayToStr(buf);
                    // Records are separated by the sequence pipe, newline, pipe; empty pieces,
                    // such as the one after the last separator, are dropped.
                    string[] defLanguageTranslation = defLanguageString.Split(new string[] { "|\n|" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in defLanguageTranslation) {
                        string[] kv = line.Split(new string[] { "|=|" }, StringSplitOptions.None);
                        // A record that does not split into exactly a key and a value, for example
                        // one whose text contains the |=| separator, is ignored.
                        if (kv.Length == 2) {
                            _translation[kv[0]] = kv[1];
                        }
                    }
                    defLanguageStream.Close();

                    // Falls back to "en" when the file held no language entry.
                    PWSettings.Language = _translation.ContainsKey("_Language_") ? _translation["_Language_"] : "en";
                    _lastTranslationForm = _translation.ContainsKey("_Form_") ? _translation["_Form_"] : "";
                    return _translation.ContainsKey("_Language_");
                }
            } catch (Exception) {
            }
            return false;
        }
        /// <summary>
        /// English-only lookup that never initialises: it needs the English table built by
        /// InitLanguage, since the indexer is used directly. A braced code with no English text
        /// comes back without its braces. Unlike T, it applies no currency, temperature or newline
        /// handling.
        /// </summary>
        public static string T_en(string formName, string code) {
            // Only MainForm and Help are kept as form names; every other name maps to MainForm.
            if (formName != "MainForm" && formName != "Help") {
                formName = "MainForm";
            }
            if (code.StartsWith("{") && code.EndsWith("}")) {
                code = code.Substring(1, code.Length - 2);
                string found = null;
                if (_englishtranslationtable[formName].TryGetValue(code, out found)) {
                    code = found;
                }
            }
            return code;
        }
        /// <summary>
        /// Main translation entry. Only text wrapped in braces is treated as a code, and anything
        /// else is returned unchanged. For "{Save}" it looks up "Save" in the current language,
        /// then in English, and otherwise returns "Save" itself. Exceptions are swallowed and the
        /// partly processed text is returned.
        /// </summary>
        public static string T(string formName, string code) {
            bool ptest = false;
            if (code.StartsWith("{") && code.EndsWith("}")) {
                ptest = true;
                code = code.Substring(1, code.Length - 2);
            } else {
                return code;
            }
            try {
                if (formName != "MainForm" && formName != "Help") {
                    formName = "MainForm";
                }
                // When the configured source (database or settings data) no longer matches the one
                // the tables were built from, every cached table is dropped so InitLanguage
                // rebuilds from the new source.
                if (_translationtable != null && _translationSourceIsDB != PWCore.UseDbForTranslations) {
                    _translationtable.Clear();
                    _translationtable = null;
                    _translation = null; // force language reload from updated locations
                    _englishtranslationtable = null;
                }
                // Initialises on first use, after Clear, or when a different form is requested.
                if (_translation == null || _translation.Count == 0 || _lastTranslationForm != formName) {
                    InitLanguage(formName, PWSettings.Language);
                }
                if (ptest) {
                    // Stored codes encode line breaks as the two characters backslash and n, so
                    // the code is escaped the same way before lookup; Windows line endings are
                    // first reduced to a single newline.
                    code = code.Replace("\r\n", "\n").Replace("\n", "\\n");
                    string found = null;
                    // An empty translation counts as missing, so English is tried instead.
                    if (_translation.TryGetValue(code, out found) && found.Length > 0) {
                        code = found;
                    } else if (_englishtranslationtable[formName].TryGetValue(code, out found)) {
                        code = found;
                    }
                    // Translations are written with the euro sign and Celsius. These are replaced
                    // by the configured currency symbol and, when enabled, by the Fahrenheit
                    // label; only the text changes, not any number inside it.
                    code = code.Replace("€", PWSettings.CurrencySymbol);
                    if (PWApplication.UseFahrenheit) {
                        code = code.Replace("°C", "°F");
                    }
                    // Texts prefixed "rtf:" have a small set of HTML-like tags and real newlines
                    // turned into RTF control words. They are returned before the final step, so
                    // escaped backslash-n sequences stay as they are.
                    if (code.StartsWith("rtf:")) {
                        code = code.Substring(4)
                            .Replace(@"<b>", @"\b ")
                            .Replace(@"</b>", @"\b0 ")
                            .Replace(@"<i>", @"\i ")
                            .Replace(@"</i>", @"\i0 ")
                            .Replace(@"<br>", @"\par ")
                            .Replace("\n", @"\par ")
                            .Replace(@"<sub>", @"\sub ")
                            .Replace(@"</sub>", @"\nosupersub ");
                        return code;
                    }
                }
            } catch (Exception) {
            }
            // Turns the escaped line breaks back into real newlines.
            return code.Replace("\\n", "\n");
        }
        /// <summary>
        /// Fills the language list once from framework cultures: each neutral culture adds its
        /// lowercased name and native name, and each specific culture adds its currency symbol
        /// once. The current culture's symbol is added on every call if missing, and the same
        /// dictionary instance is returned each time.
        /// </summary>
        public static Dictionary<string, string> GetLanguages() {
            if (_languages.Count == 0) {
                foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.FrameworkCultures)) {
                    if (ci.IsNeutralCulture) {
                        _languages.Add(ci.Name.ToLower(), ci.NativeName);
                    } else if (!_currencies.ContainsKey(ci.NumberFormat.CurrencySymbol)) {
                        _currencies.Add(ci.NumberFormat.CurrencySymbol, ci.NumberFormat.CurrencySymbol);
                    }
                }
            }
            if (!_currencies.ContainsKey(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol)) {
                _currencies.Add(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol);
            }
            return _languages;
        }
        /// <summary>
        /// Returns the shared currency set, filling it through GetLanguages when it is empty.
        /// </summary>
        public static Dictionary<string, string> GetCurrencies() {
            if (_currencies.Count == 0) {
                GetLanguages();
            }
            return _currencies;
        }

        /// <summary>
        /// Translates a pipe-separated list in one lookup and pairs each item with its translation
        /// by position. For "{on|off}" the codes are "on" and "off", T looks up the single key
        /// "on|off", and a translation "aan|uit" maps on to aan and off to uit. Items beyond the
        /// translated count keep their code, and duplicate codes make Add throw.
        /// </summary>
        public static Dictionary<string, string> TranslateList(string list) {
            string[] codes = list.Replace("{", "").Replace("}", "").Split('|');
            string[] local = T(list).Split('|');
            Dictionary<string, string> ret = new Dictionary<string, string>(codes.Length);
            for (int i = 0; i < codes.Length; ++i) {
                ret.Add(codes[i], i < local.Length ? local[i] : codes[i]);
            }
            return ret;
        }

        /// <summary>
        /// Checks a language code, lowercased, against the list of database and file-based
        /// languages, which is built on first use.
        /// </summary>
        public static bool IsSupportedLanguage(string name) {
            if (_supportedLanguages == null) {
                _supportedLanguages = GetAdditionalLanguages(PWTranslation.GetSupportedLanguages());
            }
            return _supportedLanguages.Contains(name.ToLower());
        }

        /// <summary>
        /// Appends a symbol to the pipe-delimited list; the leading and trailing pipes let Contains
        /// match whole symbols only, and the appended pipe keeps that shape.
        /// </summary>
        public static void AddSupportedCurrency(string currency) {
            if (!_supportedCurrencies.Contains(@"|" + currency + @"|")) {
                _supportedCurrencies += (currency + @"|");
            }
        }
        /// <summary>
        /// The current culture's symbol is accepted even when it is not in the list.
        /// </summary>
        public static bool IsSupportedCurrency(string currency) {
            return currency == CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol || _supportedCurrencies.Contains(@"|" + currency + @"|");
        }

        /// <summary>
        /// Returns a copy of langs extended with the language codes of language_*.xml files in the
        /// application's langs folder. For "language_de-CH.xml" the part before the first dot is
        /// "language_de-CH", and dropping its nine-character prefix gives "de-ch". A file name that
        /// fails to parse is skipped, and a missing or unreadable folder leaves the copy unchanged.
        /// </summary>
        public static List<string> GetAdditionalLanguages(IList<string> langs) {
            List<string> retval = new List<string>(langs);
            try {
                string searchPath = string.Format(@"{0}\langs", PWSettings.ApplicationPath);
                if (Directory.Exists(searchPath)) {
                    foreach (FileInfo fi in new DirectoryInfo(searchPath).GetFiles(@"language_*.xml", SearchOption.TopDirectoryOnly)) {
                        try {
                            string lang = fi.Name.Split('.')[0].Substring(9).ToLower();
                            if (!retval.Contains(lang)) {
                                retval.Add(lang.ToLower());
                            }
                        } catch { }
                    }
                }
            } catch (Exception) {
            }
            return retval;
        }
        /// <summary>
        /// Returns the closest supported language as en or en-us
        /// </summary>
        public static string ClosestSupportedLanguage(string language) {
            // Tries the full lowercased tag first, then its part before the first hyphen, so
            // "de-CH" yields "de-ch", else "de" if that is supported, else "en".
            language = language.ToLower();
            if (_supportedLanguages == null) {
                _supportedLanguages = GetAdditionalLanguages(PWTranslation.GetSupportedLanguages());
            }
            if (_supportedLanguages.Contains(language)) {
                return language;
            }
            language = language.Split('-')[0];
            if (!_supportedLanguages.Contains(language)) {
                return "en";
            } else {
                return language;
            }
        }
        private static SortedDictionary<string, string> _countrylist;
        /// <summary>
        /// Builds code-to-name country pairs on first use from the Windows telephony country list
        /// in the registry; an exception stops the scan but keeps the entries already added.
        /// </summary>
        public static SortedDictionary<string, string> CountryList {
            get {
                if (_countrylist == null) {
                    _countrylist = new SortedDictionary<string, string>();
                    // First: look at registry
                    try {
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Telephony\\Country List", false);
                        if (rk != null) {
                            string[] countries = rk.GetSubKeyNames();
                            foreach (string s in countries) {
                                RegistryKey rs = rk.OpenSubKey(s);
                                string country = rs.GetValue("Name").ToString();
                                _countrylist.Add(s, country);
                                rs.Close();
                            }
                            rk.Close();
                        }
                    } catch (Exception) {
                    }
                }
                // Fewer than ten entries counts as an unusable registry list, so the built-in
                // resource of "code;name" items separated by pipes is added on top; items that do
                // not split into exactly two parts are skipped.
                if (_countrylist.Count < 10) {
                    // Second: use the built-in list
                    string[] countries = Valnelix.Core.Properties.Resources.CountryList_en.Split('|');
                    foreach (string data in countries) {
                        string[] kv = data.Split(';');
                        if (kv.Length == 2) {
                            _countrylist.Add(kv[0], kv[1]);
                        }
                    }
                }
                return _countrylist;
            }
        }
        /// <summary>
        /// Returns the current user's country setting as "iCountry:sCountry" from the International
        /// control panel key, or an empty string when the key or either value is missing or
        /// unreadable.
        /// </summary>
        public static string LocalCountry {
            get {
                try {
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey("Control Panel\\International", false);
                    string country = string.Format(
                        @"{0}:{1}",
                           rk.GetValue("iCountry").ToString(),
                           rk.GetValue("sCountry").ToString());
                    rk.Close();
                    return country;
                } catch (Exception) {
                }
                return "";
            }
        }

        /// <summary>
        /// Builds the translation tables and selects the dictionary for form nspace into
        /// _translation. On the first call it sets the English table to an empty placeholder, so
        /// the nested call for "en" does not enter this branch again. That call builds English,
        /// which is kept as the fallback, and the tables are then cleared for any other language.
        /// When no table exists the method loads one and calls itself once more, which only runs
        /// the selection in finally.
        /// </summary>
        public static void InitLanguage(string nspace, string lang) {
            lock (_translationLock) {
                if (_englishtranslationtable == null) {
                    _englishtranslationtable = new Dictionary<string, Dictionary<string, string>>();
                    InitLanguage(nspace, "en");
                    _englishtranslationtable = _translationtable;
                    _englishtranslation = _translation;
                    if (lang != "en") {
                        _translationtable = null;
                        _translation = null;
                    }
                }
                try {
                    if (_translationtable == null) {
                        // Cleared so that the first parsed record decides which columns are
                        // languages.
                        _supportedLanguages = null;
                        try {
                            if (PWCore.UseDbForTranslations) {
                                InitLanguageFromDB(nspace, lang);
                            } else {
                                _translationtable = new Dictionary<string, Dictionary<string, string>>();
                                _translationSourceIsDB = false;
                                string translationData = PWSettings.TranslationData;
                                // Each record is one INSERT statement; splitting on the newline
                                // before INSERT INTO separates them.
                                string[] trec = translationData.Split(new string[] { "\nINSERT INTO " }, StringSplitOptions.RemoveEmptyEntries);
                                // commap captures each bracketed column name. valuep matches each
                                // value that follows "(" or ",": a number, an empty string '', a
                                // #...# literal or a quoted string with doubled quotes, ending
                                // before "," or ")".
                                Regex commap = new Regex("[(|,]\\[([^\\]]*)\\]");
                                Regex valuep = new Regex("[\\(,](?:\\d|''|#.*?#|'.*?[^']')+(?=[\\),])");
                                foreach (string line in trec) {
                                    string form = null;
                                    string code = null;
                                    string word = null;
                                    try {
                                        // Splits a record into its column list and its value list;
                                        // a record without the separator is skipped.
                                        string[] s1 = line.Split(new string[] { ") VALUES " }, 2, StringSplitOptions.RemoveEmptyEntries);
                                        if (s1.Length != 2) {
                                            continue;
                                        }
                                        MatchCollection commatchcol = commap.Matches(s1[0]);
                                        MatchCollection valuematchcol = valuep.Matches(s1[1]);
                                        // Records with fewer than five columns, or whose column
                                        // and value counts differ, are skipped, since values are
                                        // paired with columns by position.
                                        if (commatchcol.Count < 5) {
                                            continue;
                                        }
                                        if (commatchcol.Count != valuematchcol.Count) {
                                            continue;
                                        }
                                        // Only the first usable record defines the languages:
                                        // every column other than type, form, code, uuid or a name
                                        // ending in date, provided its value is a quoted string.
                                        if (_supportedLanguages == null) {
                                            _supportedLanguages = new List<string>();
                                            for (int i = 0; i < commatchcol.Count && i < valuematchcol.Count; ++i) {
                                                Match m = commatchcol[i];
                                                string column = m.Groups[1].Value.ToLower();
                                                if (column == "type" || column == "form" || column == "code" || column == "uuid" || column.EndsWith("date")) {
                                                    continue;
                                                }
                                                string value = valuematchcol[i].Value;
                                                value = value.Substring(1);
                                                if (value.Length == 0 || value[0] != '\'') {
                                                    continue;
                                                }
                                                if (!_supportedLanguages.Contains(column)) {
                                                    _supportedLanguages.Add(column);
                                                }
                                            }
                                        }
                                        for (int i = 0; i < commatchcol.Count && i < valuematchcol.Count; ++i) {
                                            Match m = commatchcol[i];
                                            string column = m.Groups[1].Value.ToLower();
                                            if (column == "type" || column == "uuid" || column.EndsWith("date")) {
                                                continue;
                                            }
                                            string value = valuematchcol[i].Value;
                                            value = value.Substring(1); //strip leading (
                                            if (value.Length == 0 || value[0] != '\'') {
                                                continue;
                                            }
                                            // Removes the surrounding quotes and turns doubled
                                            // quotes back into single ones, so 'it''s' becomes
                                            // it's.
                                            value = value.Substring(1, value.Length - 2).Replace("''", "'");
                                            if (column == "form") {
                                                form = value;
                                            } else if (column == "code") {
                                                code = value;
                                            } else if (column == lang) {
                                                word = value;
                                            }
                                            // Stops reading columns once form, code and the
                                            // requested language are all known.
                                            if (form != null && code != null && word != null) {
                                                break;
                                            }
                                        }
                                        // A record without a form column makes ContainsKey throw
                                        // on the null key, and the catch below skips it. A row
                                        // with no text for the language creates its form but adds
                                        // no code, and for a duplicate code the first text wins.
                                        if (!_translationtable.ContainsKey(form)) {
                                            _translationtable.Add(form, new Dictionary<string, string>());
                                        }
                                        if (word != null && !_translationtable[form].ContainsKey(code)) {
                                            _translationtable[form].Add(code, word);
                                        }
                                    } catch (Exception) {
                                    }
                                }
                                // Rebuilds each form dictionary with its entries inserted in
                                // ascending order of translated text, compared by the current
                                // culture's string comparison.
                                Dictionary<string, Dictionary<string, string>> tmp = new Dictionary<string, Dictionary<string, string>>(_translationtable);
                                _translationtable = new Dictionary<string, Dictionary<string, string>>();
                                foreach (KeyValuePair<string, Dictionary<string, string>> form in tmp) {
                                    List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>(form.Value);
                                    list.Sort((KeyValuePair<string, string> firstPair, KeyValuePair<string, string> nextPair)=> {
                                        return firstPair.Value.CompareTo(nextPair.Value);
                                    });
                                    _translationtable[form.Key] = new Dictionary<string, string>(list.Count);
                                    foreach (KeyValuePair<string, string> pair in list) {
                                        _translationtable[form.Key].Add(pair.Key, pair.Value);
                                    }
                                }
                            }
                        } catch (Exception) {
                        }
                        // Adds the languages of any language files.
                        _supportedLanguages = GetAdditionalLanguages(_supportedLanguages);
                        // An XML file for lang may replace the table built above; the recursive
                        // call then selects the form from whichever table is current.
                        LoadLanguage(lang);
                        InitLanguage(nspace, lang);
                    }

                } finally {
                    // Falls back to the English dictionary for forms missing from the current
                    // table; _translation stays null when neither table has the form, so the next
                    // T call initialises again.
                    if (_translationtable != null) {
                        if (!_translationtable.TryGetValue(nspace, out _translation)) {
                            if (_englishtranslationtable != null) {
                                _englishtranslationtable.TryGetValue(nspace, out _translation);
                            }
                        }
                        _lastTranslationForm = nspace;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the table with one dictionary per namespace from the database and takes the
        /// supported languages from there. The source flag is set only after every namespace has
        /// loaded, so a failure leaves it false, and while the database setting is on, T drops and
        /// rebuilds the tables on its next call.
        /// </summary>
        private static void InitLanguageFromDB(string nspace, string lang) {
            _supportedLanguages = new List<string>(PWTranslation.GetSupportedLanguages());
            try {
                _translationtable = new Dictionary<string, Dictionary<string, string>>();
                IList<string> namespaces = PWTranslation.GetNameSpaces();
                foreach (string ns in namespaces) {
                    _translationtable[ns] = PWTranslation.GetListByForm(ns, lang);
                }
                _translationSourceIsDB = true;
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Returns the dictionary the table itself holds for the form, so changes to it affect
        /// lookups, or null when the form is absent; it throws when no table has been built.
        /// </summary>
        public static Dictionary<string, string> GetListByForm(string form) {
            if (!_translationtable.ContainsKey(form)) {
                return null;
            }
            return _translationtable[form];
        }
        /// <summary>
        /// Collects types for the form clssname plus "Types", keyed by lowercased code.
        /// Current-language entries with non-empty text come first, and English entries fill the
        /// remaining keys; when keys differ only by case, the first one seen is kept.
        /// </summary>
        public static Dictionary<string, PWType> GetTypeList(string clssname) {
            string form = clssname + "Types";
            Dictionary<string, PWType> typelist = new Dictionary<string, PWType>();
            // Translating the empty code "{}" only serves to make T build the tables.
            if (_translationtable == null || _translationtable.Count == 0) {
                T(form, "{}");
            }
            if (_translationtable.ContainsKey(form)) {
                foreach (KeyValuePair<string, string> item in _translationtable[form]) {
                    string key = item.Key.ToLower();
                    if (!typelist.ContainsKey(key) && item.Value.Length > 0) {
                        typelist.Add(key, new PWType(key, item.Value, key));
                    }
                }
            }
            if (_englishtranslationtable.ContainsKey(form)) {
                foreach (KeyValuePair<string, string> item in _englishtranslationtable[form]) {
                    string key = item.Key.ToLower();
                    if (!typelist.ContainsKey(key)) {
                        typelist.Add(key, new PWType(key, item.Value, key));
                    }
                }
            }
            return typelist;
        }
        /// <summary>
        /// Ensures the translation table has a column for the language. The code is limited to
        /// letters, digits, underscore and hyphen before it is placed in the bracketed column name.
        /// A MEMO column with an empty default is added when missing, and null cells are set to ''.
        /// Any failure returns false, which LoadLanguage treats as no database write-back.
        /// </summary>
        public static bool AddLanguage(string code) {
            try {
                if (code == null || !Regex.IsMatch(code, @"^[A-Za-z0-9_\-]+$")) {
                    return false;
                }
                if (!PWTranslation.Root.HasColumn(code)) {
                    PWDBObject.ExecuteQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [{1}] MEMO DEFAULT ''", PWTranslation.Root.TableName, code));
                }
                PWDBObject.ExecuteQuery(string.Format("UPDATE [{0}] SET [{1}] = '' WHERE [{1}] IS NULL", PWTranslation.Root.TableName, code));
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads language_{langcode}.xml from the langs folder as the whole current table, keeping
        /// only translations for langcode. It returns false without changing the table when the
        /// file is missing, fails schema validation or lacks a _ListVersion_ entry. The same holds
        /// when its list version is older than the one already loaded; a version that does not
        /// parse as a date does not block loading.
        /// </summary>
        public static bool LoadLanguage(string langcode) {
            try {
                string filename = string.Format(@"{0}\langs\language_{1}.xml", PWSettings.ApplicationPath, langcode);
                if (!File.Exists(filename)) {
                    return false;
                }
                string xml = File.ReadAllText(filename);
                string error = XmlValidator.Validate(xml, XMLSchemas.language_export);
                if (error.Length > 0) {
                    return false;
                }
                Regex lv = new Regex(@"\[_ListVersion_\].*?lang=.*?CDATA\[([^\]]*)\]", RegexOptions.Singleline);
                Match m = lv.Match(xml);
                if (!m.Success || m.Groups.Count < 2) {
                    return false;
                }
                DateTime dat;
                if (DateTime.TryParse(m.Groups[1].Value, out dat)) {
                    if (_translationtable != null && _translationtable.ContainsKey("_System_")
                     && _translationtable["_System_"].ContainsKey("_ListVersion_")) {
                        DateTime sys;
                        // Only a strictly newer loaded version blocks the file, so equal dates
                        // still load.
                        if (DateTime.TryParse(_translationtable["_System_"]["_ListVersion_"], out sys) && sys > dat) {
                            return false;
                        }
                    }
                }

                // When the column could be added or already exists, the translations are also
                // written back to the database through PWTranslation.
                bool isadmin = AddLanguage(langcode);
                if (isadmin) {
                    PWClassObject.SetTableName(typeof(PWTranslation), "TextWord", "translation");
                    new PWTranslation().Init();
                }
                // The current table is replaced before parsing, so a later exception, such as a
                // duplicate code within a namespace, returns false with only the entries read so
                // far.
                _translationtable = new Dictionary<string, Dictionary<string, string>>();
                XmlDocument xd = new XmlDocument();
                // Setting XmlResolver to null keeps the parser from fetching external resources.
                xd.XmlResolver = null;
                xd.LoadXml(xml);
                XmlNodeList xns = xd.SelectNodes("/LanguageExport/Word");
                foreach (XmlNode xn in xns) {
                    int id = int.Parse(xn.Attributes["ID"].InnerText);

                    XmlNode xct = xn.SelectSingleNode("Code");
                    string nspace = xn.Attributes["NameSpace"].InnerText;
                    if (!_translationtable.ContainsKey(nspace)) {
                        _translationtable.Add(nspace, new Dictionary<string, string>());
                    }
                    XmlNodeList xvals = xn.SelectNodes("Translation");
                    // When writing back, a PWTranslation is created from the Word's ID and
                    // receives the text for langcode.
                    PWTranslation rec = isadmin ? new PWTranslation(id) : null;
                    foreach (XmlNode xv in xvals) {
                        if (xv.Attributes["lang"].InnerText == langcode) {
                            _translationtable[nspace].Add(xct.InnerText, xv.InnerText);
                            if (isadmin) {
                                rec.Set(langcode, xv.InnerText);
                            }
                        }
                        // The record is stored after every Translation element, not only after the
                        // matching one.
                        if (isadmin) {
                            rec.Store();
                        }
                    }
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Adapts the static translation methods to the ITranslate interface; both members use the
        /// default form.
        /// </summary>
        public class Translator : ITranslate {
            #region ITranslate Members
            public string _T(string code) {
                return PWTranslate.T(code);
            }
            public string _F(string code, params object[] args) { return PWTranslate.F(code, args); }
            #endregion
        }
        #endregion
    }
}
