/*
 * Holds image lists loaded from the form's embedded resources as a single shared hidden form.
 * Other code reaches the lists through the static Resources property.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Valnelix.Images
{
    public class ResourceFrm : Form
    {
        private static ResourceFrm instance = null;
        private IContainer components;
        public ImageList icons_48;
        public ImageList icons_t_48;
        private PictureBox pictureBox1;
        public ImageList icons_10;
        public ImageList icons_state_16;

        public static void Init()
        {
            // If Resources already created the instance, Init skips it, and that form is never
            // shown.
            if (instance == null)
            {
                instance = new ResourceFrm();
                instance.WindowState = FormWindowState.Minimized;
                // Showing it minimized and then hiding it creates the window once while keeping it
                // off screen.
                instance.Show();
                instance.Hide();
            }
        }

        public static ResourceFrm Resources
        {
            get
            {
                if (instance == null)
                {
                    // The instance is created here without being shown.
                    instance = new ResourceFrm();
                }
                return instance;
            }
        }
        public ResourceFrm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the four image lists, so disposing it frees them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceFrm));
            this.icons_48 = new System.Windows.Forms.ImageList(this.components);
            this.icons_t_48 = new System.Windows.Forms.ImageList(this.components);
            this.icons_10 = new System.Windows.Forms.ImageList(this.components);
            this.icons_state_16 = new System.Windows.Forms.ImageList(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // icons_48
            // 
            this.icons_48.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_48.ImageStream")));
            this.icons_48.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_48.Images.SetKeyName(0, "type_0");
            this.icons_48.Images.SetKeyName(1, "type_1");
            this.icons_48.Images.SetKeyName(2, "type_2");
            this.icons_48.Images.SetKeyName(3, "type_3.png");
            this.icons_48.Images.SetKeyName(4, "module");
            this.icons_48.Images.SetKeyName(5, "switch.png");
            this.icons_48.Images.SetKeyName(6, "appliance");
            this.icons_48.Images.SetKeyName(7, "group");
            this.icons_48.Images.SetKeyName(8, "rooms");
            this.icons_48.Images.SetKeyName(9, "schedule");
            this.icons_48.Images.SetKeyName(10, "schedules.png");
            this.icons_48.Images.SetKeyName(11, "schedule_disabled.png");
            this.icons_48.Images.SetKeyName(12, "amplifier.png");
            this.icons_48.Images.SetKeyName(13, "projector.png");
            this.icons_48.Images.SetKeyName(14, "breadmaker.png");
            this.icons_48.Images.SetKeyName(15, "charger.png");
            this.icons_48.Images.SetKeyName(16, "coffee_maker.png");
            this.icons_48.Images.SetKeyName(17, "computer_desktop.png");
            this.icons_48.Images.SetKeyName(18, "cooler_water.png");
            this.icons_48.Images.SetKeyName(19, "deepfryer.png");
            this.icons_48.Images.SetKeyName(20, "dishwasher.png");
            this.icons_48.Images.SetKeyName(21, "dryer.png");
            this.icons_48.Images.SetKeyName(22, "dvd_player.png");
            this.icons_48.Images.SetKeyName(23, "electric_heater.png");
            this.icons_48.Images.SetKeyName(24, "electricfan.png");
            this.icons_48.Images.SetKeyName(25, "fax.png");
            this.icons_48.Images.SetKeyName(26, "foodprocessor.png");
            this.icons_48.Images.SetKeyName(27, "freezer.png");
            this.icons_48.Images.SetKeyName(28, "game_console.png");
            this.icons_48.Images.SetKeyName(29, "heater_central.png");
            this.icons_48.Images.SetKeyName(30, "heater_electric.png");
            this.icons_48.Images.SetKeyName(31, "hometheater.png");
            this.icons_48.Images.SetKeyName(32, "lamp.png");
            this.icons_48.Images.SetKeyName(33, "lighting.png");
            this.icons_48.Images.SetKeyName(34, "machine_vending.png");
            this.icons_48.Images.SetKeyName(35, "microwave.png");
            this.icons_48.Images.SetKeyName(36, "monitor.png");
            this.icons_48.Images.SetKeyName(37, "multifunctional.png");
            this.icons_48.Images.SetKeyName(38, "computer_notebook.png");
            this.icons_48.Images.SetKeyName(39, "oven.png");
            this.icons_48.Images.SetKeyName(40, "oven_microwave.png");
            this.icons_48.Images.SetKeyName(41, "player_disc.png");
            this.icons_48.Images.SetKeyName(42, "printer.png");
            this.icons_48.Images.SetKeyName(43, "pump_heater.png");
            this.icons_48.Images.SetKeyName(44, "radio.png");
            this.icons_48.Images.SetKeyName(45, "refrigerator.png");
            this.icons_48.Images.SetKeyName(46, "router.png");
            this.icons_48.Images.SetKeyName(47, "satelitedish.png");
            this.icons_48.Images.SetKeyName(48, "scanner.png");
            this.icons_48.Images.SetKeyName(49, "settop.png");
            this.icons_48.Images.SetKeyName(50, "solarpanel.png");
            this.icons_48.Images.SetKeyName(51, "speakers.png");
            this.icons_48.Images.SetKeyName(52, "tanningbed.png");
            this.icons_48.Images.SetKeyName(53, "telephone.png");
            this.icons_48.Images.SetKeyName(54, "toaster.png");
            this.icons_48.Images.SetKeyName(55, "turbine_wind.png");
            this.icons_48.Images.SetKeyName(56, "tv.png");
            this.icons_48.Images.SetKeyName(57, "vcr.png");
            this.icons_48.Images.SetKeyName(58, "washingmachine.png");
            this.icons_48.Images.SetKeyName(59, "water_bed.png");
            this.icons_48.Images.SetKeyName(60, "water_heater_vessel.png");
            this.icons_48.Images.SetKeyName(61, "watercooker.png");
            this.icons_48.Images.SetKeyName(62, "zz_misc.png");
            this.icons_48.Images.SetKeyName(63, "report");
            this.icons_48.Images.SetKeyName(64, "floor.png");
            this.icons_48.Images.SetKeyName(65, "room.png");
            this.icons_48.Images.SetKeyName(66, "application.png");
            this.icons_48.Images.SetKeyName(67, "network.png");
            this.icons_48.Images.SetKeyName(68, "switching");
            this.icons_48.Images.SetKeyName(69, "type_5.png");
            this.icons_48.Images.SetKeyName(70, "type_6.png");
            this.icons_48.Images.SetKeyName(71, "submeter.png");
            this.icons_48.Images.SetKeyName(72, "type_1004");
            this.icons_48.Images.SetKeyName(73, "type_1005");
            this.icons_48.Images.SetKeyName(74, "meter_cupboard.png");
            this.icons_48.Images.SetKeyName(75, "type_100.png");
            this.icons_48.Images.SetKeyName(76, "stretch");
            this.icons_48.Images.SetKeyName(77, "logo_legrand.png");
            this.icons_48.Images.SetKeyName(78, "logo.png");
            this.icons_48.Images.SetKeyName(79, "type_-1.png");
            this.icons_48.Images.SetKeyName(80, "appliances.png");
            this.icons_48.Images.SetKeyName(81, "groups.png");
            this.icons_48.Images.SetKeyName(82, "type_0900-00.png");
            this.icons_48.Images.SetKeyName(83, "type_0900-11.png");
            this.icons_48.Images.SetKeyName(84, "type_0900-48.png");
            this.icons_48.Images.SetKeyName(85, "type_0900-79.png");
            this.icons_48.Images.SetKeyName(86, "type_0900-93.png");
            this.icons_48.Images.SetKeyName(87, "type_0901-88.png");
            this.icons_48.Images.SetKeyName(88, "type_1200-48.png");
            this.icons_48.Images.SetKeyName(89, "type_1009");
            this.icons_48.Images.SetKeyName(90, "ethernet.png");
            this.icons_48.Images.SetKeyName(91, "trigger_type_3.png");
            this.icons_48.Images.SetKeyName(92, "trigger_type_5.png");
            this.icons_48.Images.SetKeyName(93, "trigger_type_6.png");
            this.icons_48.Images.SetKeyName(94, "trigger_type_100.png");
            this.icons_48.Images.SetKeyName(95, "jnz-umg103.png");
            this.icons_48.Images.SetKeyName(96, "jnzumg103.png");
            this.icons_48.Images.SetKeyName(97, "jnz-rmu301.png");
            this.icons_48.Images.SetKeyName(98, "jnzrmu301.png");
            this.icons_48.Images.SetKeyName(99, "jnz-umg96rm.png");
            this.icons_48.Images.SetKeyName(100, "jnzumg96rm.png");
            this.icons_48.Images.SetKeyName(101, "jnz-umg604.png");
            this.icons_48.Images.SetKeyName(102, "jnzumg604.png");
            this.icons_48.Images.SetKeyName(103, "type_1001.png");
            this.icons_48.Images.SetKeyName(104, "pwcentral.png");
            this.icons_48.Images.SetKeyName(105, "pwcentralgas.png");
            this.icons_48.Images.SetKeyName(106, "type_1003.png");
            this.icons_48.Images.SetKeyName(107, "pwcentralwater.png");
            this.icons_48.Images.SetKeyName(108, "type_1002.png");
            this.icons_48.Images.SetKeyName(109, "type_9.png");
            this.icons_48.Images.SetKeyName(110, "airconditioner.png");
            this.icons_48.Images.SetKeyName(111, "type_2002.png");
            this.icons_48.Images.SetKeyName(112, "type_2000.png");
            this.icons_48.Images.SetKeyName(113, "type_2001.png");
            this.icons_48.Images.SetKeyName(114, "smile.png");
            this.icons_48.Images.SetKeyName(115, "umg604.png");
            this.icons_48.Images.SetKeyName(116, "slp.png");
            this.icons_48.Images.SetKeyName(117, "type_2003.png");
            this.icons_48.Images.SetKeyName(118, "type_2004.png");
            this.icons_48.Images.SetKeyName(119, "trigger_type_2001.png");
            this.icons_48.Images.SetKeyName(120, "trigger_type_2003.png");
            this.icons_48.Images.SetKeyName(121, "type_2005.png");
            // 
            // icons_t_48
            // 
            this.icons_t_48.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_t_48.ImageStream")));
            this.icons_t_48.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_t_48.Images.SetKeyName(0, "appliance");
            this.icons_t_48.Images.SetKeyName(1, "group.png");
            this.icons_t_48.Images.SetKeyName(2, "rooms.png");
            this.icons_t_48.Images.SetKeyName(3, "amplifier.png");
            this.icons_t_48.Images.SetKeyName(4, "charger.png");
            this.icons_t_48.Images.SetKeyName(5, "coffee_maker.png");
            this.icons_t_48.Images.SetKeyName(6, "computer_desktop.png");
            this.icons_t_48.Images.SetKeyName(7, "computer_notebook.png");
            this.icons_t_48.Images.SetKeyName(8, "cooler_water.png");
            this.icons_t_48.Images.SetKeyName(9, "deepfryer.png");
            this.icons_t_48.Images.SetKeyName(10, "dishwasher.png");
            this.icons_t_48.Images.SetKeyName(11, "dryer.png");
            this.icons_t_48.Images.SetKeyName(12, "electricfan.png");
            this.icons_t_48.Images.SetKeyName(13, "fax.png");
            this.icons_t_48.Images.SetKeyName(14, "foodprocessor.png");
            this.icons_t_48.Images.SetKeyName(15, "freezer.png");
            this.icons_t_48.Images.SetKeyName(16, "game_console.png");
            this.icons_t_48.Images.SetKeyName(17, "heater_central.png");
            this.icons_t_48.Images.SetKeyName(18, "heater_electric.png");
            this.icons_t_48.Images.SetKeyName(19, "hometheater.png");
            this.icons_t_48.Images.SetKeyName(20, "house.png");
            this.icons_t_48.Images.SetKeyName(21, "icon_floor.png");
            this.icons_t_48.Images.SetKeyName(22, "icon_group.png");
            this.icons_t_48.Images.SetKeyName(23, "icon_plug_minus.png");
            this.icons_t_48.Images.SetKeyName(24, "icon_plug_plus.png");
            this.icons_t_48.Images.SetKeyName(25, "lamp.png");
            this.icons_t_48.Images.SetKeyName(26, "lighting.png");
            this.icons_t_48.Images.SetKeyName(27, "machine_vending.png");
            this.icons_t_48.Images.SetKeyName(28, "monitor.png");
            this.icons_t_48.Images.SetKeyName(29, "multifunctional.png");
            this.icons_t_48.Images.SetKeyName(30, "oven.png");
            this.icons_t_48.Images.SetKeyName(31, "oven_microwave.png");
            this.icons_t_48.Images.SetKeyName(32, "player_disc.png");
            this.icons_t_48.Images.SetKeyName(33, "printer.png");
            this.icons_t_48.Images.SetKeyName(34, "projector.png");
            this.icons_t_48.Images.SetKeyName(35, "pump_heater.png");
            this.icons_t_48.Images.SetKeyName(36, "radio.png");
            this.icons_t_48.Images.SetKeyName(37, "refrigerator.png");
            this.icons_t_48.Images.SetKeyName(38, "router.png");
            this.icons_t_48.Images.SetKeyName(39, "satelitedish.png");
            this.icons_t_48.Images.SetKeyName(40, "scanner.png");
            this.icons_t_48.Images.SetKeyName(41, "settop.png");
            this.icons_t_48.Images.SetKeyName(42, "solarpanel.png");
            this.icons_t_48.Images.SetKeyName(43, "speakers.png");
            this.icons_t_48.Images.SetKeyName(44, "tanningbed.png");
            this.icons_t_48.Images.SetKeyName(45, "telephone.png");
            this.icons_t_48.Images.SetKeyName(46, "toaster.png");
            this.icons_t_48.Images.SetKeyName(47, "turbine_wind.png");
            this.icons_t_48.Images.SetKeyName(48, "tv.png");
            this.icons_t_48.Images.SetKeyName(49, "vcr.png");
            this.icons_t_48.Images.SetKeyName(50, "ventilation.png");
            this.icons_t_48.Images.SetKeyName(51, "washingmachine.png");
            this.icons_t_48.Images.SetKeyName(52, "water_bed.png");
            this.icons_t_48.Images.SetKeyName(53, "water_heater_vessel.png");
            this.icons_t_48.Images.SetKeyName(54, "water_heating_vessel.png");
            this.icons_t_48.Images.SetKeyName(55, "watercooker.png");
            this.icons_t_48.Images.SetKeyName(56, "zz_misc.png");
            this.icons_t_48.Images.SetKeyName(57, "logo.png");
            this.icons_t_48.Images.SetKeyName(58, "logo_legrand.png");
            this.icons_t_48.Images.SetKeyName(59, "type_-1.png");
            this.icons_t_48.Images.SetKeyName(60, "stick.png");
            this.icons_t_48.Images.SetKeyName(61, "type_0");
            this.icons_t_48.Images.SetKeyName(62, "circle+");
            this.icons_t_48.Images.SetKeyName(63, "type_1");
            this.icons_t_48.Images.SetKeyName(64, "circle");
            this.icons_t_48.Images.SetKeyName(65, "type_2");
            this.icons_t_48.Images.SetKeyName(66, "switch.png");
            this.icons_t_48.Images.SetKeyName(67, "type_3.png");
            this.icons_t_48.Images.SetKeyName(68, "sense");
            this.icons_t_48.Images.SetKeyName(69, "type_5.png");
            this.icons_t_48.Images.SetKeyName(70, "scan");
            this.icons_t_48.Images.SetKeyName(71, "type_6.png");
            this.icons_t_48.Images.SetKeyName(72, "legrandzed.png");
            this.icons_t_48.Images.SetKeyName(73, "type_100.png");
            this.icons_t_48.Images.SetKeyName(74, "submeter.png");
            this.icons_t_48.Images.SetKeyName(75, "type_1004");
            this.icons_t_48.Images.SetKeyName(76, "type_1005");
            this.icons_t_48.Images.SetKeyName(77, "type_1009");
            this.icons_t_48.Images.SetKeyName(78, "floor.png");
            this.icons_t_48.Images.SetKeyName(79, "room.png");
            this.icons_t_48.Images.SetKeyName(80, "application.png");
            this.icons_t_48.Images.SetKeyName(81, "network.png");
            this.icons_t_48.Images.SetKeyName(82, "switching");
            this.icons_t_48.Images.SetKeyName(83, "meter_cupboard.png");
            this.icons_t_48.Images.SetKeyName(84, "report");
            this.icons_t_48.Images.SetKeyName(85, "stretch");
            this.icons_t_48.Images.SetKeyName(86, "appliances.png");
            this.icons_t_48.Images.SetKeyName(87, "groups.png");
            this.icons_t_48.Images.SetKeyName(88, "type_0900-00.png");
            this.icons_t_48.Images.SetKeyName(89, "type_0900-11.png");
            this.icons_t_48.Images.SetKeyName(90, "type_0900-48.png");
            this.icons_t_48.Images.SetKeyName(91, "type_0900-79.png");
            this.icons_t_48.Images.SetKeyName(92, "type_0900-93.png");
            this.icons_t_48.Images.SetKeyName(93, "type_0901-88.png");
            this.icons_t_48.Images.SetKeyName(94, "type_1200-48.png");
            this.icons_t_48.Images.SetKeyName(95, "ethernet.png");
            this.icons_t_48.Images.SetKeyName(96, "jnz-umg96rm.png");
            this.icons_t_48.Images.SetKeyName(97, "jnzumg96rm.png");
            this.icons_t_48.Images.SetKeyName(98, "jnz-umg103.png");
            this.icons_t_48.Images.SetKeyName(99, "jnzumg103.png");
            this.icons_t_48.Images.SetKeyName(100, "jnz-rmu301.png");
            this.icons_t_48.Images.SetKeyName(101, "jnzrmu301.png");
            this.icons_t_48.Images.SetKeyName(102, "jnz-umg604.png");
            this.icons_t_48.Images.SetKeyName(103, "jnzumg604.png");
            this.icons_t_48.Images.SetKeyName(104, "trigger_type_3.png");
            this.icons_t_48.Images.SetKeyName(105, "trigger_type_5.png");
            this.icons_t_48.Images.SetKeyName(106, "trigger_type_6.png");
            this.icons_t_48.Images.SetKeyName(107, "trigger_type_100.png");
            this.icons_t_48.Images.SetKeyName(108, "pwcentral.png");
            this.icons_t_48.Images.SetKeyName(109, "type_1001.png");
            this.icons_t_48.Images.SetKeyName(110, "pwcentralwater.png");
            this.icons_t_48.Images.SetKeyName(111, "type_1002.png");
            this.icons_t_48.Images.SetKeyName(112, "pwcentralgas.png");
            this.icons_t_48.Images.SetKeyName(113, "type_1003.png");
            this.icons_t_48.Images.SetKeyName(114, "schedule.png");
            this.icons_t_48.Images.SetKeyName(115, "schedules.png");
            this.icons_t_48.Images.SetKeyName(116, "schedule_disabled.png");
            this.icons_t_48.Images.SetKeyName(117, "type_9.png");
            this.icons_t_48.Images.SetKeyName(118, "airconditioner.png");
            this.icons_t_48.Images.SetKeyName(119, "type_2002.png");
            this.icons_t_48.Images.SetKeyName(120, "type_2000.png");
            this.icons_t_48.Images.SetKeyName(121, "type_2001.png");
            this.icons_t_48.Images.SetKeyName(122, "umg604.png");
            this.icons_t_48.Images.SetKeyName(123, "slp.png");
            this.icons_t_48.Images.SetKeyName(124, "type_2003.png");
            this.icons_t_48.Images.SetKeyName(125, "type_2004.png");
            this.icons_t_48.Images.SetKeyName(126, "trigger_type_2001.png");
            this.icons_t_48.Images.SetKeyName(127, "trigger_type_2003.png");
            this.icons_t_48.Images.SetKeyName(128, "type_2005.png");
            // 
            // icons_10
            // 
            this.icons_10.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_10.ImageStream")));
            this.icons_10.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_10.Images.SetKeyName(0, "circle_blue_10.png");
            this.icons_10.Images.SetKeyName(1, "circle_green_10.png");
            this.icons_10.Images.SetKeyName(2, "circle_red_10.png");
            this.icons_10.Images.SetKeyName(3, "check_ok_10.png");
            this.icons_10.Images.SetKeyName(4, "check_error_10.png");
            this.icons_10.Images.SetKeyName(5, "slotje_10.png");
            // 
            // icons_state_16
            // 
            this.icons_state_16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_state_16.ImageStream")));
            this.icons_state_16.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_state_16.Images.SetKeyName(0, "schedule.png");
            this.icons_state_16.Images.SetKeyName(1, "schedules.png");
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Valnelix.Images.Images.logotop50;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(255, 50);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // ResourceFrm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(257, 53);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ResourceFrm";
            this.Text = "Resource";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
