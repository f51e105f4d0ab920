/*
 * Shows wizard progress on a column of twelve indicators and forwards indicator presses from the
 * button bar to subscribers of IndicatorPressed. showPanelStatus maps an index to an indicator in
 * _buttonList and marks earlier indicators done, the chosen one current and later ones disabled.
 * It then moves and reskins the connector panel beside the current indicator. The constructor
 * calls it with index 0, so a new panel starts on the first step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using System.Drawing.Design;

namespace Valnelix.UI.Wizard.Controls
{
    public partial class PWWizardPanel : PWUserControl
    {
        public PWWizardPanel()
        {
            InitializeComponent();
            showPanelStatus(0,false);
        }

        /// <summary>
        /// Show the button in the correct stat (Ready/Done)
        /// </summary>
        /// <param name="index">Index of the button</param>
        public void showPanelStatus(int index,bool lastTab)
        {
            // get all the indicators and store them in a list // these will be presented on the wizard
            if (_buttonList.Count == 0)
            {
                // Filled once, in bt1..bt12 order, so a list position equals a step number; the
                // capacity of 9 is only the starting size and the list grows to 12.
                _buttonList.Add(bbPanel.bt1);
                _buttonList.Add(bbPanel.bt2);
                _buttonList.Add(bbPanel.bt3);
                _buttonList.Add(bbPanel.bt4);
                _buttonList.Add(bbPanel.bt5);
                _buttonList.Add(bbPanel.bt6);
                _buttonList.Add(bbPanel.bt7);
                _buttonList.Add(bbPanel.bt8);
                _buttonList.Add(bbPanel.bt9);
                _buttonList.Add(bbPanel.bt10);
                _buttonList.Add(bbPanel.bt11);
                _buttonList.Add(bbPanel.bt12);
            }
            // call the index that you need.
            if (index >= _buttonList.Count)
                return;
            PWWizardIndicator indicator = _buttonList[index];
                   

            foreach (Control item in bbPanel.Controls)
            {
                if (item.GetType() == typeof(PWWizardIndicator))
                {

                    // Order is judged by TabIndex, which the designer sets from 0 for bt1 to 11
                    // for bt12; e.g. index 3 marks bt1-bt3 done, bt4 current and bt5-bt12
                    // disabled.
                    if (item.TabIndex == indicator.TabIndex)
                    {
                        ((PWWizardIndicator)item).IsDone = false;
                        ((PWWizardIndicator)item).Enabled = true;
                    }

                    else if (item.TabIndex < indicator.TabIndex)
                    {
                        ((PWWizardIndicator)item).IsDone = true;
                        ((PWWizardIndicator)item).Enabled = true;
                    }
                    else if (item.TabIndex > indicator.TabIndex)
                    {
                        ((PWWizardIndicator)item).IsDone = false;
                        ((PWWizardIndicator)item).Enabled = false;
                    }
                }
            }
            pnConnector.Left = 202;

            {
                Image myConnector = null;
                // Position relative to bt1; with bt1 at TabIndex 0 this equals index.
                _buttonIndex = indicator.TabIndex - bbPanel.bt1.TabIndex;
                switch (_buttonIndex)
                {
                    // Steps 0 and 9 get fixed Top values; every other step is placed on 25-pixel
                    // rows, the height of one indicator.
                    case 0:
                        {
                            myConnector = global::Valnelix.UI.Wizard.Images.config_btn_connector_top;
                            pnConnector.Top = 12;
                            break;
                        }
                    case 9:
                        {
                            myConnector = global::Valnelix.UI.Wizard.Images.config_btn_connector_bottom;
                            pnConnector.Top = 222;
                            break;
                        }
                       
                    default:
                        {
                            if (lastTab)
                            {
                                myConnector = global::Valnelix.UI.Wizard.Images.config_btn_connector_bottom;
                                // The last tab uses the bottom connector one pixel lower than the
                                // in-between case, e.g. step 4 gives -3 + 100 = 97.
                                pnConnector.Top = -3 + (_buttonIndex * 25);
                            } 
                            else 
                            {
                            // Between steps the image depends on whether the following indicator
                            // is done; e.g. step 3 puts the connector at -4 + 75 = 71.
                            myConnector = _buttonList[_buttonIndex + 1].IsDone ? global::Valnelix.UI.Wizard.Images.config_btn_connector_bgb : global::Valnelix.UI.Wizard.Images.config_btn_connector_bgg;
                            pnConnector.Top = -4 + (_buttonIndex * 25);
                            }
                            break;
                        }
                }
                if (myConnector != null)
                {
                    pnConnector.BackgroundImage = myConnector;
                    // The panel takes the image's size so the whole graphic shows, whichever
                    // connector was picked.
                    pnConnector.Size = myConnector.Size;
                }
            }
        }



        /// <summary>
        /// Does nothing when IndicatorPressed has no subscribers.
        /// </summary>
        private void bbPanel_ButtonPressed(object sender, EventArgs e)
        {
            // A pressed indicator is passed on to the wizard, which shows its page.
            if (IndicatorPressed != null)
                IndicatorPressed(sender, e);
        }
    }
}
