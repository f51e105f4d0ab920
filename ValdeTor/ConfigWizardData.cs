/*
 * Carries configuration wizard state as public fields: a gateway flag, a type filter starting at
 * -1, networks, the chosen network, a key, a gateway id and a MAC-adding callback.
 */
using System.Collections.Generic;
using Valnelix.UI.Wizard;
using Valnelix.Dal;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.Net;
using Valnelix.IO.Remote;

namespace ValdeTor
{
    public class ConfigWizardData:Valnelix.UI.Wizard.WizardData
    {
        public delegate bool AddMacHandler(string mac);

        public bool AddGateway;
        public int TypeFilter = -1;
        public IList<PWNetwork> Networks;
        public PWNetwork Network;
        public string Key;
        public string GatewayId;
        public AddMacHandler AddMacAddress;
    }
}
