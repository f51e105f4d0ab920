/*
 * A wizard page base class that exposes fields of the wizard's shared ConfigWizardData as
 * properties, so every page reads and writes one common data object. Each getter returns null, or
 * -1 for TypeFilter, while the page has no wizard or the wizard has no data yet. Setters cast and
 * assign with no such check, so they need both to exist. A flag records whether Init has run.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    public class ConfigWizardPage : PWWizardPage
    {
        /// <summary>
        /// Starts true and is cleared only in Init; nothing sets it back.
        /// </summary>
        private bool _initializing = true;

        /// <summary>
        /// True from construction until the page has been initialised on its first showing, while
        /// it may have no wizard yet.
        /// </summary>
        protected bool Initializing
        {
            get { return _initializing; }
        }

        /// <summary>
        /// The base initialisation runs first, so anything it triggers that reads Initializing
        /// still sees true; the flag is cleared whatever firsttime is.
        /// </summary>
        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
            _initializing = false;
        }

        #region Properties

        /// <summary>
        /// The getter's checks guard only against missing objects: if WizardData is not a
        /// ConfigWizardData, the cast throws InvalidCastException.
        /// </summary>
        public ConfigWizardData.AddMacHandler AddMacAddress
        {
            get
            {
                if ((Wizard != null) && 
                    (Wizard.WizardData != null))
                {
                    return ((ConfigWizardData)Wizard.WizardData).AddMacAddress;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ((ConfigWizardData)Wizard.WizardData).AddMacAddress = value;
            }
        }

        public IList<PWNetwork> Networks
        {
            get
            {
                if ((Wizard != null) &&
                    (Wizard.WizardData != null))
                {
                    return ((ConfigWizardData)Wizard.WizardData).Networks;
                }
                else
                {
                    return null;
                }
            }
            // Assigning stores the given list reference in the shared data, so other pages reading
            // Networks get this same list.
            set
            {
                ((ConfigWizardData)Wizard.WizardData).Networks = value;
            }
        }

        public PWNetwork Network
        {
            get
            {
                if ((Wizard != null) &&
                    (Wizard.WizardData != null))
                {
                    return ((ConfigWizardData)Wizard.WizardData).Network;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ((ConfigWizardData)Wizard.WizardData).Network = value;
            }
        }

        /// <summary>
        /// With no wizard data this yields -1 rather than 0, so a caller cannot tell that case
        /// apart from a stored filter of -1.
        /// </summary>
        public int TypeFilter
        {
            get
            {
                if ((Wizard != null) &&
                    (Wizard.WizardData != null))
                {
                    return ((ConfigWizardData)Wizard.WizardData).TypeFilter;
                }
                else
                {
                    return -1;
                }
            }
            set
            {
                ((ConfigWizardData)Wizard.WizardData).TypeFilter = value;
            }
        }

        public string Key
        {
            get
            {
                if ((Wizard != null) &&
                    (Wizard.WizardData != null))
                {
                    return ((ConfigWizardData)Wizard.WizardData).Key;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ((ConfigWizardData)Wizard.WizardData).Key = value;
            }
        }

        public string GatewayId
        {
            get
            {
                if ((Wizard != null) &&
                    (Wizard.WizardData != null))
                {
                    return ((ConfigWizardData)Wizard.WizardData).GatewayId;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ((ConfigWizardData)Wizard.WizardData).GatewayId = value;
            }
        }

        #endregion

    }
}
