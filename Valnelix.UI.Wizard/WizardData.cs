/*
 * Holds a wizard's string-keyed settings and a reference to its owning WizardForm.
 */
using System;
using System.Collections.Generic;
using Valnelix.UI.Wizard.Forms;

namespace Valnelix.UI.Wizard
{
    public class WizardData
    {
        public Dictionary<string, Object> Settings = new Dictionary<string, object>();
        public WizardForm Owner;
    }
}
