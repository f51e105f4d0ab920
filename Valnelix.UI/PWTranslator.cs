/*
 * Translates user-interface text by passing each string, with the name of its owning PWForm, to
 * the handlers of the static TranslateText event. With no handler, or with null or empty text, the
 * text comes back unchanged. GetForm walks up the parent chain and stores the found form in a
 * static field, and the form-less _T and _F overloads reuse it, so they translate against
 * whichever form was found most recently. TranslateControls recurses through a control tree and
 * picks which properties to translate by control type.
 */
using System;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI
{
    public class PWTranslator
    {
        /// <summary>
        /// The first argument is the owner name, meaning the form's Name or an empty string, not a
        /// control.
        /// </summary>
        public delegate string TranslateTextHandler(string control, string code);
        public static event TranslateTextHandler TranslateText;

        /// <summary>
        /// One cache shared by every caller. It holds the result of the latest GetForm call that
        /// was given a non-null control.
        /// </summary>
        private static PWForm _form = null;

        /// <summary>
        /// Caches the nearest PWForm (the control itself or an ancestor) in _form, which the form-less _T(code) overload also
        /// reads. A non-null control always rescans its parents. If no PWForm ancestor exists,
        /// _form becomes null and later lookups use an empty owner name.
        /// </summary>
        public static PWForm GetForm(Control control)
        {
            if (control != null)
            {
                Control ctr = control;
                while (ctr != null)
                {
                    // IsSubclassOf matches only derived types, so a control whose exact type is
                    // PWForm does not stop the walk.
                    if (ctr.GetType().IsSubclassOf(typeof(PWForm)))
                        break;
                    ctr = ctr.Parent;
                }
                // If no ancestor matched, ctr is null here and the cache is cleared.
                _form = (PWForm)ctr;
            }

            return _form;
        }

        /// <summary>
        /// Translates text which is linked PWForm
        /// </summary>
        /// <param name="code">text for translation</param>
        /// <returns></returns>
        public static string _T(string code)
        {
            // No control is given, so the owner comes from whatever form an earlier call cached.
            return _T(_form == null ? "" : _form.Name, code);
        }

        public static string _F(string code, params object[] arg)
        {
            try
            {
                // With no handler the format is skipped entirely: _F("{0} files", 3) returns "{0}
                // files".
                if (TranslateText != null)
                    return string.Format(_T(code), arg);
                else
                    return code;
            }

            catch { }

            // Reached after any exception, such as a format error, and returns the untranslated
            // code.
            return code;
        }

        /// <summary>
        /// Translates text which is linked with control
        /// </summary>
        /// <param name="control"></param>
        /// <param name="code">text for translation</param>
        /// <returns></returns>
        public static string _T(Control control, string code)
        {
            // Refreshes the shared cache as a side effect, which also changes later form-less
            // calls.
            GetForm(control);
            return _T(_form == null ? "" : _form.Name, code);
        }

        public static string _F(Control control, string code, params object[] arg)
        {
            try
            {
                if (TranslateText != null)
                    return string.Format(_T(control, code), arg);
                else
                    return code;
            }
            catch { }

            return code;
        }

        public static string _T(string owner, string code)
        {
            // Null or empty text never reaches the handler.
            if (TranslateText != null && code != null && code.Length > 0)
                return TranslateText(owner, code);
            else
                return code;
        }

        public static void _T(TreeNodeCollection nds)
        {
            if (nds == null)
                return;

            foreach (TreeNode nd in nds)
            {
                // Child nodes are translated before their parent.
                _T(nd.Nodes);
                // A node not attached to a TreeView passes null, so GetForm keeps the previously
                // cached form as owner.
                nd.Text = _T(nd.TreeView, nd.Text);
                nd.ToolTipText = _T(nd.TreeView, nd.ToolTipText);
            }
        }

        public static void _T(PWComboBox cb)
        {
            // Only data-bound combo boxes are translated. Each item must be a PWItem, and its
            // Title is replaced in place.
            if (cb.DataSource != null)
            {
                for (int n = cb.Items.Count - 1; n >= 0; n--)
                {

                    ((PWItem)cb.Items[n]).Title = _T(cb, ((PWItem)cb.Items[n]).Title);
                }
            }
        }

        public static void TranslateControls(PWForm frm)
        {
            // The caption is translated before the child controls.
            frm.Text = _T(frm, frm.Text);
            TranslateControls((Control)frm);
        }

        public static void TranslateControls(Control control)
        {
            foreach (Control ctrl in control.Controls)
            {
                // Children are translated before this control. Any font smaller than Util.Font is
                // then raised to Util.Font.
                TranslateControls(ctrl);

                //nastavime font aby se vzdycky zobrazoval dobre
                if (ctrl.Font.Size < Util.Font.Size)
                    ctrl.Font = Util.Font;

                // Image controls get their Title translated here and then still go through the
                // type-name switch below.
                if (ctrl.GetType() == typeof(PWImageControl) || ctrl.GetType().IsSubclassOf(typeof(PWImageControl)))
                {
                    ((PWImageControl)ctrl).Title = _T(ctrl, ((PWImageControl)ctrl).Title);
                }

                // The match uses the exact runtime type name, so a subclass of TreeView or
                // ListView falls through to default.
                switch (ctrl.GetType().Name)
                {
                    case "WebBrowser":
                        break;

                    case "TreeView":
                        _T(((TreeView)ctrl).Nodes);
                        break;

                    case "ListView":
                        ListView listView = (ListView)ctrl;

                        foreach (ColumnHeader col in listView.Columns)
                        {
                            col.Text = _T(ctrl, col.Text);
                        }
                        break;

                    case "PWComboBox":
                        _T((PWComboBox)ctrl);
                        break;

                    case "RichTextBox":
                        // Rich text boxes are translated only when their text starts with "{".
                        if (!ctrl.Text.StartsWith("{"))
                            break;

                        // The translation is set as plain text, and the Rtf read back then has its
                        // doubled backslashes before b, i and par turned into real control words.
                        // The paragraph mark before the closing brace is dropped.
                        if (ctrl.Text.StartsWith("{rtf:"))
                        {
                            try
                            {
                                string s = _T(ctrl, ctrl.Text);
                                ((RichTextBox)ctrl).Text = s;

                                s = ((RichTextBox)ctrl).Rtf;
                                s = s.Replace("\\\\b", "\\b")
                                   .Replace("\\\\i", "\\i")
                                   .Replace("\\\\par", "\\par")
                                   .Trim();
                                if (s.EndsWith("\\par\r\n}"))
                                    s = s.Replace("\\par\r\n}", "}");


                                ((RichTextBox)ctrl).Rtf = s;
                            }
                            catch (Exception)
                            {
                                // On failure the original text is kept and prefixed with "ERR: ".
                                ctrl.Text = "ERR: " + ctrl.Text;
                            }
                        }
                        else
                            ctrl.Text = _T(ctrl, ctrl.Text);

                        break;

                    default:
                        // A PWUserControl with a non-empty tooltip gets only its tooltip
                        // translated, not its Text.
                        if (ctrl is PWUserControl && !string.IsNullOrEmpty((ctrl as PWUserControl).ToolTipText))
                        {

                            (ctrl as PWUserControl).ToolTipText = _T(ctrl, (ctrl as PWUserControl).ToolTipText);
                        }
                        else
                        {
                            ctrl.Text = _T(ctrl, ctrl.Text);
                        }
                        break;
                }

            }
        }
    }

    public static class PWTranslatorExtensions
    {
        /// <summary>
        /// The translated format code filled in with the arguments, as PWTranslator._F.
        /// </summary>
        public static string _F(this string code, params object[] arg)
        {
            // The owner is the form cached by the latest GetForm call, as in the form-less _T.
            return PWTranslator._F(code, arg);
        }
    }
}
