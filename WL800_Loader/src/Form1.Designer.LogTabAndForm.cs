#pragma warning disable 1591

namespace WL800_Loader
{
    partial class Form1
    {
        /// <summary>
        /// Sets properties and wires events for the log tab, the connection and panel-settings
        /// areas, the background workers, the timers, the USB component and the form itself. It
        /// then resumes layout for every container. Every field it touches must already hold an
        /// instance, because this method only configures controls and never creates them.
        /// </summary>
        private void InitializeLogTabAndForm()
        {
            // The resource manager is keyed on the Form1 type, so the form's .resx resources are
            // found through this class's name. Renaming or moving the class breaks the lookups for
            // lb_pdx_pc_pass_descr.Text and $this.Icon below.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            // Only this label's text is set here. Its other properties are set elsewhere.
            this.lb_log_sf_configured_t.Text = "Configured";
            // 
            // pnl_log_sf_present
            // 
            this.pnl_log_sf_present.BackColor = System.Drawing.Color.WhiteSmoke;
            // An 8×8 status square sits three pixels below its label's top edge, so the two line
            // up. The square spans y 19–27 with its centre at 23, and the 13 px label spans 16–29
            // with its centre at 22.5.
            this.pnl_log_sf_present.Location = new System.Drawing.Point(8, 19);
            this.pnl_log_sf_present.Name = "pnl_log_sf_present";
            this.pnl_log_sf_present.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_sf_present.TabIndex = 49;
            // 
            // lb_log_sf_present_t
            // 
            this.lb_log_sf_present_t.AutoSize = true;
            // The label starts at x 17, one pixel past the square's right edge (8+8=16). The same
            // offsets repeat for every indicator row in gbx_log_ctrl.
            this.lb_log_sf_present_t.Location = new System.Drawing.Point(17, 16);
            this.lb_log_sf_present_t.Name = "lb_log_sf_present_t";
            this.lb_log_sf_present_t.Size = new System.Drawing.Size(43, 13);
            this.lb_log_sf_present_t.TabIndex = 47;
            this.lb_log_sf_present_t.Text = "Present";
            // 
            // gbx_log_ctrl
            // 
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_servstop);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_servstop_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_servgo);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_servgo_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_apstop);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_apstop_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_apgo);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_apgo_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_leaventw);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_leaventw_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_setntw);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_setntw_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_getntw);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_getntw_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_dbg);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_dbg_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_factory);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_factory_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_get);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_get_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_rst);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_rst_t);
            this.gbx_log_ctrl.Controls.Add(this.pnl_log_cf_setup);
            this.gbx_log_ctrl.Controls.Add(this.lb_log_cf_setup_t);
            // The group sits just right of lbx_log, whose right edge is 15+418=433. Its height of
            // 188 holds the lowest row, whose square ends at 173+8=181.
            this.gbx_log_ctrl.Location = new System.Drawing.Point(439, 10);
            this.gbx_log_ctrl.Name = "gbx_log_ctrl";
            this.gbx_log_ctrl.Size = new System.Drawing.Size(97, 188);
            this.gbx_log_ctrl.TabIndex = 48;
            this.gbx_log_ctrl.TabStop = false;
            this.gbx_log_ctrl.Text = "Control";
            // 
            // pnl_log_cf_servstop
            // 
            this.pnl_log_cf_servstop.BackColor = System.Drawing.Color.WhiteSmoke;
            // The lowest indicator row. Its position sets the minimum height of gbx_log_ctrl.
            this.pnl_log_cf_servstop.Location = new System.Drawing.Point(8, 173);
            this.pnl_log_cf_servstop.Name = "pnl_log_cf_servstop";
            this.pnl_log_cf_servstop.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_servstop.TabIndex = 53;
            // 
            // lb_log_cf_servstop_t
            // 
            this.lb_log_cf_servstop_t.AutoSize = true;
            this.lb_log_cf_servstop_t.Location = new System.Drawing.Point(17, 170);
            this.lb_log_cf_servstop_t.Name = "lb_log_cf_servstop_t";
            this.lb_log_cf_servstop_t.Size = new System.Drawing.Size(61, 13);
            this.lb_log_cf_servstop_t.TabIndex = 52;
            this.lb_log_cf_servstop_t.Text = "Server stop";
            // 
            // pnl_log_cf_servgo
            // 
            this.pnl_log_cf_servgo.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_servgo.Location = new System.Drawing.Point(8, 159);
            this.pnl_log_cf_servgo.Name = "pnl_log_cf_servgo";
            this.pnl_log_cf_servgo.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_servgo.TabIndex = 53;
            // 
            // lb_log_cf_servgo_t
            // 
            this.lb_log_cf_servgo_t.AutoSize = true;
            this.lb_log_cf_servgo_t.Location = new System.Drawing.Point(17, 156);
            this.lb_log_cf_servgo_t.Name = "lb_log_cf_servgo_t";
            this.lb_log_cf_servgo_t.Size = new System.Drawing.Size(61, 13);
            this.lb_log_cf_servgo_t.TabIndex = 52;
            this.lb_log_cf_servgo_t.Text = "Server start";
            // 
            // pnl_log_cf_apstop
            // 
            this.pnl_log_cf_apstop.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_apstop.Location = new System.Drawing.Point(8, 145);
            this.pnl_log_cf_apstop.Name = "pnl_log_cf_apstop";
            this.pnl_log_cf_apstop.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_apstop.TabIndex = 53;
            // 
            // lb_log_cf_apstop_t
            // 
            this.lb_log_cf_apstop_t.AutoSize = true;
            this.lb_log_cf_apstop_t.Location = new System.Drawing.Point(17, 142);
            this.lb_log_cf_apstop_t.Name = "lb_log_cf_apstop_t";
            this.lb_log_cf_apstop_t.Size = new System.Drawing.Size(68, 13);
            this.lb_log_cf_apstop_t.TabIndex = 52;
            this.lb_log_cf_apstop_t.Text = "WiFi AP stop";
            // 
            // pnl_log_cf_apgo
            // 
            this.pnl_log_cf_apgo.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_apgo.Location = new System.Drawing.Point(8, 131);
            this.pnl_log_cf_apgo.Name = "pnl_log_cf_apgo";
            this.pnl_log_cf_apgo.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_apgo.TabIndex = 51;
            // 
            // lb_log_cf_apgo_t
            // 
            this.lb_log_cf_apgo_t.AutoSize = true;
            this.lb_log_cf_apgo_t.Location = new System.Drawing.Point(17, 128);
            this.lb_log_cf_apgo_t.Name = "lb_log_cf_apgo_t";
            this.lb_log_cf_apgo_t.Size = new System.Drawing.Size(68, 13);
            this.lb_log_cf_apgo_t.TabIndex = 50;
            this.lb_log_cf_apgo_t.Text = "WiFi AP start";
            // 
            // pnl_log_cf_leaventw
            // 
            this.pnl_log_cf_leaventw.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_leaventw.Location = new System.Drawing.Point(8, 117);
            this.pnl_log_cf_leaventw.Name = "pnl_log_cf_leaventw";
            this.pnl_log_cf_leaventw.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_leaventw.TabIndex = 51;
            // 
            // lb_log_cf_leaventw_t
            // 
            this.lb_log_cf_leaventw_t.AutoSize = true;
            this.lb_log_cf_leaventw_t.Location = new System.Drawing.Point(17, 114);
            this.lb_log_cf_leaventw_t.Name = "lb_log_cf_leaventw_t";
            this.lb_log_cf_leaventw_t.Size = new System.Drawing.Size(78, 13);
            this.lb_log_cf_leaventw_t.TabIndex = 50;
            this.lb_log_cf_leaventw_t.Text = "Leave network";
            // 
            // pnl_log_cf_setntw
            // 
            this.pnl_log_cf_setntw.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_setntw.Location = new System.Drawing.Point(8, 104);
            this.pnl_log_cf_setntw.Name = "pnl_log_cf_setntw";
            this.pnl_log_cf_setntw.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_setntw.TabIndex = 51;
            // 
            // lb_log_cf_setntw_t
            // 
            this.lb_log_cf_setntw_t.AutoSize = true;
            this.lb_log_cf_setntw_t.Location = new System.Drawing.Point(17, 101);
            this.lb_log_cf_setntw_t.Name = "lb_log_cf_setntw_t";
            this.lb_log_cf_setntw_t.Size = new System.Drawing.Size(64, 13);
            this.lb_log_cf_setntw_t.TabIndex = 50;
            this.lb_log_cf_setntw_t.Text = "Set network";
            // 
            // pnl_log_cf_getntw
            // 
            this.pnl_log_cf_getntw.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_getntw.Location = new System.Drawing.Point(8, 90);
            this.pnl_log_cf_getntw.Name = "pnl_log_cf_getntw";
            this.pnl_log_cf_getntw.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_getntw.TabIndex = 51;
            // 
            // lb_log_cf_getntw_t
            // 
            this.lb_log_cf_getntw_t.AutoSize = true;
            this.lb_log_cf_getntw_t.Location = new System.Drawing.Point(17, 87);
            this.lb_log_cf_getntw_t.Name = "lb_log_cf_getntw_t";
            this.lb_log_cf_getntw_t.Size = new System.Drawing.Size(80, 13);
            this.lb_log_cf_getntw_t.TabIndex = 50;
            this.lb_log_cf_getntw_t.Text = "Get network list";
            // 
            // pnl_log_cf_dbg
            // 
            this.pnl_log_cf_dbg.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_dbg.Location = new System.Drawing.Point(8, 76);
            this.pnl_log_cf_dbg.Name = "pnl_log_cf_dbg";
            this.pnl_log_cf_dbg.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_dbg.TabIndex = 51;
            // 
            // lb_log_cf_dbg_t
            // 
            this.lb_log_cf_dbg_t.AutoSize = true;
            this.lb_log_cf_dbg_t.Location = new System.Drawing.Point(17, 73);
            this.lb_log_cf_dbg_t.Name = "lb_log_cf_dbg_t";
            this.lb_log_cf_dbg_t.Size = new System.Drawing.Size(62, 13);
            this.lb_log_cf_dbg_t.TabIndex = 50;
            this.lb_log_cf_dbg_t.Text = "Debug cmd";
            // 
            // pnl_log_cf_factory
            // 
            this.pnl_log_cf_factory.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_factory.Location = new System.Drawing.Point(8, 61);
            this.pnl_log_cf_factory.Name = "pnl_log_cf_factory";
            this.pnl_log_cf_factory.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_factory.TabIndex = 51;
            // 
            // lb_log_cf_factory_t
            // 
            this.lb_log_cf_factory_t.AutoSize = true;
            this.lb_log_cf_factory_t.Location = new System.Drawing.Point(17, 58);
            this.lb_log_cf_factory_t.Name = "lb_log_cf_factory_t";
            this.lb_log_cf_factory_t.Size = new System.Drawing.Size(68, 13);
            this.lb_log_cf_factory_t.TabIndex = 50;
            this.lb_log_cf_factory_t.Text = "Factory reest";
            // 
            // pnl_log_cf_get
            // 
            this.pnl_log_cf_get.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_get.Location = new System.Drawing.Point(8, 47);
            this.pnl_log_cf_get.Name = "pnl_log_cf_get";
            this.pnl_log_cf_get.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_get.TabIndex = 51;
            // 
            // lb_log_cf_get_t
            // 
            this.lb_log_cf_get_t.AutoSize = true;
            this.lb_log_cf_get_t.Location = new System.Drawing.Point(17, 44);
            this.lb_log_cf_get_t.Name = "lb_log_cf_get_t";
            this.lb_log_cf_get_t.Size = new System.Drawing.Size(49, 13);
            this.lb_log_cf_get_t.TabIndex = 50;
            this.lb_log_cf_get_t.Text = "Get flags";
            // 
            // pnl_log_cf_rst
            // 
            this.pnl_log_cf_rst.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_rst.Location = new System.Drawing.Point(8, 33);
            this.pnl_log_cf_rst.Name = "pnl_log_cf_rst";
            this.pnl_log_cf_rst.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_rst.TabIndex = 51;
            // 
            // lb_log_cf_rst_t
            // 
            this.lb_log_cf_rst_t.AutoSize = true;
            this.lb_log_cf_rst_t.Location = new System.Drawing.Point(17, 30);
            this.lb_log_cf_rst_t.Name = "lb_log_cf_rst_t";
            this.lb_log_cf_rst_t.Size = new System.Drawing.Size(41, 13);
            this.lb_log_cf_rst_t.TabIndex = 50;
            this.lb_log_cf_rst_t.Text = "Restart";
            // 
            // pnl_log_cf_setup
            // 
            this.pnl_log_cf_setup.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnl_log_cf_setup.Location = new System.Drawing.Point(8, 19);
            this.pnl_log_cf_setup.Name = "pnl_log_cf_setup";
            this.pnl_log_cf_setup.Size = new System.Drawing.Size(8, 8);
            this.pnl_log_cf_setup.TabIndex = 49;
            // 
            // lb_log_cf_setup_t
            // 
            this.lb_log_cf_setup_t.AutoSize = true;
            this.lb_log_cf_setup_t.Location = new System.Drawing.Point(17, 16);
            this.lb_log_cf_setup_t.Name = "lb_log_cf_setup_t";
            this.lb_log_cf_setup_t.Size = new System.Drawing.Size(35, 13);
            this.lb_log_cf_setup_t.TabIndex = 47;
            this.lb_log_cf_setup_t.Text = "Setup";
            // 
            // chb_log_pause
            // 
            this.chb_log_pause.AutoSize = true;
            this.chb_log_pause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chb_log_pause.Location = new System.Drawing.Point(15, 536);
            this.chb_log_pause.Name = "chb_log_pause";
            this.chb_log_pause.Size = new System.Drawing.Size(53, 17);
            this.chb_log_pause.TabIndex = 23;
            this.chb_log_pause.Text = "Pause";
            this.chb_log_pause.UseVisualStyleBackColor = true;
            // 
            // btn_log_clear
            // 
            this.btn_log_clear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_log_clear.Location = new System.Drawing.Point(391, 533);
            this.btn_log_clear.Name = "btn_log_clear";
            this.btn_log_clear.Size = new System.Drawing.Size(42, 23);
            this.btn_log_clear.TabIndex = 22;
            this.btn_log_clear.Text = "Clear";
            this.btn_log_clear.UseVisualStyleBackColor = true;
            // The handler method named here must exist on Form1 with the matching EventHandler
            // signature. Renaming it means changing this line too.
            this.btn_log_clear.Click += new System.EventHandler(this.btn_log_clear_Click);
            // 
            // lbx_log
            // 
            this.lbx_log.ColumnWidth = 600;
            // With an owner-draw mode, the list box paints nothing itself. Every item is drawn by
            // my_lbx_log_DrawItem, and any change to how items look belongs there.
            this.lbx_log.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            // The 6.75 pt font sets the text size of the owner-drawn rows, which the DrawItem
            // handler reads through the event's Font.
            this.lbx_log.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbx_log.FormattingEnabled = true;
            this.lbx_log.HorizontalScrollbar = true;
            this.lbx_log.Location = new System.Drawing.Point(15, 16);
            this.lbx_log.Name = "lbx_log";
            // Several items can be selected at once. SelectedIndex reports only the first, so code
            // acting on a selection must read SelectedItems or SelectedIndices.
            this.lbx_log.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbx_log.Size = new System.Drawing.Size(418, 508);
            this.lbx_log.TabIndex = 0;
            this.lbx_log.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.my_lbx_log_DrawItem);
            this.lbx_log.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lbx_log_MouseUp);
            // 
            // rb_mode_wifi
            // 
            this.rb_mode_wifi.AutoSize = true;
            // Checked is set before CheckedChanged is attached, so rb_mode_wifi_CheckedChanged
            // does not run during initialisation. Attaching the handler first would make it fire
            // here.
            this.rb_mode_wifi.Checked = true;
            this.rb_mode_wifi.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rb_mode_wifi.Location = new System.Drawing.Point(12, 109);
            this.rb_mode_wifi.Name = "rb_mode_wifi";
            this.rb_mode_wifi.Size = new System.Drawing.Size(120, 17);
            this.rb_mode_wifi.TabIndex = 14;
            // In a radio group, only the checked button takes a tab stop, which is why TabStop is
            // set on the one that starts checked.
            this.rb_mode_wifi.TabStop = true;
            this.rb_mode_wifi.Text = "Wireless connection";
            this.rb_mode_wifi.UseVisualStyleBackColor = true;
            // rb_mode_wifi and rb_mode_com both sit directly on the form, so they form one radio
            // group. Checking one unchecks the other, and both CheckedChanged handlers fire: one
            // for the button losing the check, one for the button gaining it.
            this.rb_mode_wifi.CheckedChanged += new System.EventHandler(this.rb_mode_wifi_CheckedChanged);
            // 
            // rb_mode_com
            // 
            this.rb_mode_com.AutoSize = true;
            this.rb_mode_com.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rb_mode_com.Location = new System.Drawing.Point(12, 130);
            this.rb_mode_com.Name = "rb_mode_com";
            this.rb_mode_com.Size = new System.Drawing.Size(188, 17);
            this.rb_mode_com.TabIndex = 15;
            this.rb_mode_com.Text = "USB connection (adapter required)";
            this.rb_mode_com.UseVisualStyleBackColor = true;
            this.rb_mode_com.CheckedChanged += new System.EventHandler(this.rb_mode_com_CheckedChanged);
            // 
            // lb_port_t
            // 
            this.lb_port_t.AutoSize = true;
            this.lb_port_t.Location = new System.Drawing.Point(22, 7);
            this.lb_port_t.Name = "lb_port_t";
            this.lb_port_t.Size = new System.Drawing.Size(29, 13);
            this.lb_port_t.TabIndex = 16;
            this.lb_port_t.Text = "Port:";
            // 
            // btn_save
            // 
            this.btn_save.Enabled = false;
            this.btn_save.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_save.Location = new System.Drawing.Point(703, 597);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(157, 23);
            this.btn_save.TabIndex = 17;
            this.btn_save.Text = "Send settings to WL800";
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);
            // 
            // pb_rw
            // 
            this.pb_rw.Location = new System.Drawing.Point(0, 627);
            this.pb_rw.Name = "pb_rw";
            this.pb_rw.Size = new System.Drawing.Size(867, 5);
            this.pb_rw.Step = 1;
            this.pb_rw.TabIndex = 10;
            // 
            // lb_cp_type_t
            // 
            this.lb_cp_type_t.AutoSize = true;
            this.lb_cp_type_t.Location = new System.Drawing.Point(9, 242);
            this.lb_cp_type_t.Name = "lb_cp_type_t";
            this.lb_cp_type_t.Size = new System.Drawing.Size(85, 13);
            this.lb_cp_type_t.TabIndex = 11;
            this.lb_cp_type_t.Text = "Operation mode:";
            // 
            // cbx_cp_type
            // 
            this.cbx_cp_type.FormattingEnabled = true;
            // The item order fixes the SelectedIndex values 0–3. Code that reads the selection by
            // index changes meaning if the items are reordered.
            this.cbx_cp_type.Items.AddRange(new object[] {
            "LANLENIX",
            "DSC",
            "PARADOX",
            "OTHER"});
            this.cbx_cp_type.Location = new System.Drawing.Point(110, 239);
            this.cbx_cp_type.Name = "cbx_cp_type";
            this.cbx_cp_type.Size = new System.Drawing.Size(85, 21);
            this.cbx_cp_type.TabIndex = 11;
            this.cbx_cp_type.SelectedIndexChanged += new System.EventHandler(this.cbx_cp_type_SelectedIndexChanged);
            // 
            // btn_serial_scan
            // 
            this.btn_serial_scan.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_serial_scan.Location = new System.Drawing.Point(155, 4);
            this.btn_serial_scan.Name = "btn_serial_scan";
            this.btn_serial_scan.Size = new System.Drawing.Size(26, 21);
            this.btn_serial_scan.TabIndex = 18;
            this.btn_serial_scan.Text = "↻";
            this.btn_serial_scan.UseVisualStyleBackColor = true;
            this.btn_serial_scan.Click += new System.EventHandler(this.btn_serial_scan_Click);
            // 
            // pnl_rs
            // 
            this.pnl_rs.Controls.Add(this.lb_port_t);
            this.pnl_rs.Controls.Add(this.btn_serial_scan);
            this.pnl_rs.Controls.Add(this.cbx_com);
            this.pnl_rs.Location = new System.Drawing.Point(3, 153);
            this.pnl_rs.Name = "pnl_rs";
            this.pnl_rs.Size = new System.Drawing.Size(200, 80);
            this.pnl_rs.TabIndex = 11;
            // pnl_rs and pnl_wifi occupy the same rectangle, (3,153) at 200×80. Only one of them
            // should be visible at a time. The starting state, with pnl_rs hidden and pnl_wifi
            // shown, matches rb_mode_wifi starting checked.
            this.pnl_rs.Visible = false;
            // 
            // pnl_wifi
            // 
            this.pnl_wifi.Controls.Add(this.btn_direct_conn);
            this.pnl_wifi.Controls.Add(this.btn_wifi_return_to_home);
            this.pnl_wifi.Controls.Add(this.btn_wifiScan);
            // Same rectangle as pnl_rs. Its bottom edge is 153+80=233, just above cbx_cp_type at y
            // 239.
            this.pnl_wifi.Location = new System.Drawing.Point(3, 153);
            this.pnl_wifi.Name = "pnl_wifi";
            this.pnl_wifi.Size = new System.Drawing.Size(200, 80);
            // Tab order inside the panel follows TabIndex (scan 18, disconnect 19, direct connect
            // 20), not the order the controls were added in.
            this.pnl_wifi.TabIndex = 19;
            // 
            // btn_direct_conn
            // 
            this.btn_direct_conn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_direct_conn.Location = new System.Drawing.Point(20, 29);
            this.btn_direct_conn.Name = "btn_direct_conn";
            this.btn_direct_conn.Size = new System.Drawing.Size(160, 23);
            this.btn_direct_conn.TabIndex = 20;
            this.btn_direct_conn.Text = "Direct connect to IP address";
            this.btn_direct_conn.UseVisualStyleBackColor = true;
            this.btn_direct_conn.Click += new System.EventHandler(this.btn_direct_conn_Click);
            // 
            // btn_wifi_return_to_home
            // 
            this.btn_wifi_return_to_home.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_wifi_return_to_home.Location = new System.Drawing.Point(20, 54);
            this.btn_wifi_return_to_home.Name = "btn_wifi_return_to_home";
            this.btn_wifi_return_to_home.Size = new System.Drawing.Size(160, 23);
            this.btn_wifi_return_to_home.TabIndex = 19;
            this.btn_wifi_return_to_home.Text = "Disconnect";
            this.btn_wifi_return_to_home.UseVisualStyleBackColor = true;
            this.btn_wifi_return_to_home.Click += new System.EventHandler(this.btn_wifi_return_to_home_Click);
            // 
            // btn_wifiScan
            // 
            this.btn_wifiScan.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_wifiScan.Location = new System.Drawing.Point(20, 4);
            this.btn_wifiScan.Name = "btn_wifiScan";
            this.btn_wifiScan.Size = new System.Drawing.Size(160, 23);
            this.btn_wifiScan.TabIndex = 18;
            this.btn_wifiScan.Text = "Start scan";
            this.btn_wifiScan.UseVisualStyleBackColor = true;
            this.btn_wifiScan.Click += new System.EventHandler(this.btn_wifiScan_Click);
            // 
            // bw_wifiScan
            // 
            this.bw_wifiScan.WorkerSupportsCancellation = true;
            this.bw_wifiScan.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw_wifiScan_DoWork);
            this.bw_wifiScan.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw_wifiScan_RunWorkerCompleted);
            // 
            // bw_waitForConnectionToWL800AP
            // 
            this.bw_waitForConnectionToWL800AP.WorkerReportsProgress = true;
            this.bw_waitForConnectionToWL800AP.WorkerSupportsCancellation = true;
            this.bw_waitForConnectionToWL800AP.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw_waitForConnectionToWL800AP_DoWork);
            this.bw_waitForConnectionToWL800AP.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw_waitForConnectionToWL800AP_ProgressChanged);
            this.bw_waitForConnectionToWL800AP.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw_waitForConnectionToWL800AP_RunWorkerCompleted);
            // 
            // lb_status
            // 
            this.lb_status.AutoSize = true;
            this.lb_status.Location = new System.Drawing.Point(252, 602);
            this.lb_status.Name = "lb_status";
            // With AutoSize on, the zero width is just the size of empty text. The label grows
            // rightward from x 252 when text is set, clear of link_logs, which ends at 206+43=249.
            this.lb_status.Size = new System.Drawing.Size(0, 13);
            this.lb_status.TabIndex = 11;
            // 
            // lb_conn_meth_t
            // 
            this.lb_conn_meth_t.AutoSize = true;
            this.lb_conn_meth_t.Location = new System.Drawing.Point(9, 93);
            this.lb_conn_meth_t.Name = "lb_conn_meth_t";
            this.lb_conn_meth_t.Size = new System.Drawing.Size(147, 13);
            this.lb_conn_meth_t.TabIndex = 20;
            this.lb_conn_meth_t.Text = "Connection method selection:";
            // 
            // pnl_pdx_settings
            // 
            this.pnl_pdx_settings.Controls.Add(this.pnl_dsc_settings);
            this.pnl_pdx_settings.Controls.Add(this.lb_pdx_pc_pass_check);
            this.pnl_pdx_settings.Controls.Add(this.lb_pdx_pc_pass_descr);
            this.pnl_pdx_settings.Controls.Add(this.lb_pdx_sections_t);
            this.pnl_pdx_settings.Controls.Add(this.cbx_pdx_cp_type);
            this.pnl_pdx_settings.Controls.Add(this.cbx_pdx_baud);
            this.pnl_pdx_settings.Controls.Add(this.lb_pdx_bud_t);
            this.pnl_pdx_settings.Controls.Add(this.lb_pdx_panel_t);
            this.pnl_pdx_settings.Controls.Add(this.lb_pdx_pc_pass_t);
            this.pnl_pdx_settings.Controls.Add(this.btn_pdx_check_pc_pass);
            this.pnl_pdx_settings.Controls.Add(this.tb_pdx_pc_pass);
            this.pnl_pdx_settings.Location = new System.Drawing.Point(3, 260);
            this.pnl_pdx_settings.Name = "pnl_pdx_settings";
            this.pnl_pdx_settings.Size = new System.Drawing.Size(200, 276);
            this.pnl_pdx_settings.TabIndex = 11;
            // Starts hidden. Its bottom edge is 260+276=536, which leaves room for gbx_tpl at y
            // 541.
            this.pnl_pdx_settings.Visible = false;
            // 
            // pnl_dsc_settings
            // 
            this.pnl_dsc_settings.Controls.Add(this.lb_dsc_sett_pinarm_t);
            this.pnl_dsc_settings.Controls.Add(this.lb_dsc_sett_quickarm_t);
            this.pnl_dsc_settings.Controls.Add(this.rb_dsc_sett_pinarm);
            this.pnl_dsc_settings.Controls.Add(this.rb_dsc_sett_quickarm);
            // At (0,0) and the same 200×276 as its parent, so when shown it hides all the PDX
            // controls beneath it.
            this.pnl_dsc_settings.Location = new System.Drawing.Point(0, 0);
            this.pnl_dsc_settings.Name = "pnl_dsc_settings";
            this.pnl_dsc_settings.Size = new System.Drawing.Size(200, 276);
            this.pnl_dsc_settings.TabIndex = 11;
            this.pnl_dsc_settings.Visible = false;
            // 
            // lb_dsc_sett_pinarm_t
            // 
            this.lb_dsc_sett_pinarm_t.ForeColor = System.Drawing.Color.Gray;
            this.lb_dsc_sett_pinarm_t.Location = new System.Drawing.Point(9, 91);
            this.lb_dsc_sett_pinarm_t.Name = "lb_dsc_sett_pinarm_t";
            // AutoSize is off and the width is fixed at 183, so the long text wraps within the 45
            // px height. Enabling AutoSize would put it on a single line.
            this.lb_dsc_sett_pinarm_t.Size = new System.Drawing.Size(183, 45);
            this.lb_dsc_sett_pinarm_t.TabIndex = 22;
            this.lb_dsc_sett_pinarm_t.Text = "User will be identified by user code, but system will select arming mode automati" +
    "cally by it\'s configuration";
            // 
            // lb_dsc_sett_quickarm_t
            // 
            this.lb_dsc_sett_quickarm_t.ForeColor = System.Drawing.Color.Gray;
            this.lb_dsc_sett_quickarm_t.Location = new System.Drawing.Point(9, 25);
            this.lb_dsc_sett_quickarm_t.Name = "lb_dsc_sett_quickarm_t";
            this.lb_dsc_sett_quickarm_t.Size = new System.Drawing.Size(183, 46);
            this.lb_dsc_sett_quickarm_t.TabIndex = 21;
            this.lb_dsc_sett_quickarm_t.Text = "Can choose \"Away\" or \"Stay\" arming modes, but user won\'t be identified";
            // 
            // rb_dsc_sett_pinarm
            // 
            this.rb_dsc_sett_pinarm.AutoSize = true;
            this.rb_dsc_sett_pinarm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rb_dsc_sett_pinarm.Location = new System.Drawing.Point(9, 74);
            this.rb_dsc_sett_pinarm.Name = "rb_dsc_sett_pinarm";
            this.rb_dsc_sett_pinarm.Size = new System.Drawing.Size(117, 17);
            this.rb_dsc_sett_pinarm.TabIndex = 16;
            this.rb_dsc_sett_pinarm.Text = "\"User code\" arming";
            this.rb_dsc_sett_pinarm.UseVisualStyleBackColor = true;
            // 
            // rb_dsc_sett_quickarm
            // 
            this.rb_dsc_sett_quickarm.AutoSize = true;
            // Checked is set before CheckedChanged is attached, so the handler does not fire
            // during initialisation.
            this.rb_dsc_sett_quickarm.Checked = true;
            this.rb_dsc_sett_quickarm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rb_dsc_sett_quickarm.Location = new System.Drawing.Point(9, 8);
            this.rb_dsc_sett_quickarm.Name = "rb_dsc_sett_quickarm";
            this.rb_dsc_sett_quickarm.Size = new System.Drawing.Size(116, 17);
            this.rb_dsc_sett_quickarm.TabIndex = 15;
            this.rb_dsc_sett_quickarm.TabStop = true;
            this.rb_dsc_sett_quickarm.Text = "\"Quick arm\" arming";
            this.rb_dsc_sett_quickarm.UseVisualStyleBackColor = true;
            this.rb_dsc_sett_quickarm.CheckedChanged += new System.EventHandler(this.rb_dsc_sett_quickarm_CheckedChanged);
            // 
            // lb_pdx_pc_pass_check
            // 
            this.lb_pdx_pc_pass_check.Location = new System.Drawing.Point(9, 237);
            this.lb_pdx_pc_pass_check.Name = "lb_pdx_pc_pass_check";
            this.lb_pdx_pc_pass_check.Size = new System.Drawing.Size(183, 29);
            this.lb_pdx_pc_pass_check.TabIndex = 29;
            this.lb_pdx_pc_pass_check.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lb_pdx_pc_pass_descr
            // 
            this.lb_pdx_pc_pass_descr.Location = new System.Drawing.Point(9, 93);
            this.lb_pdx_pc_pass_descr.Name = "lb_pdx_pc_pass_descr";
            this.lb_pdx_pc_pass_descr.Size = new System.Drawing.Size(183, 115);
            this.lb_pdx_pc_pass_descr.TabIndex = 28;
            // The text is read from the form's resources, not from a literal. Edit it in the .resx
            // file.
            this.lb_pdx_pc_pass_descr.Text = resources.GetString("lb_pdx_pc_pass_descr.Text");
            // 
            // lb_pdx_sections_t
            // 
            this.lb_pdx_sections_t.AutoSize = true;
            this.lb_pdx_sections_t.Location = new System.Drawing.Point(73, 71);
            this.lb_pdx_sections_t.Name = "lb_pdx_sections_t";
            this.lb_pdx_sections_t.Size = new System.Drawing.Size(124, 13);
            this.lb_pdx_sections_t.TabIndex = 27;
            this.lb_pdx_sections_t.Text = "(sections [911] or [3012])";
            // 
            // cbx_pdx_cp_type
            // 
            this.cbx_pdx_cp_type.FormattingEnabled = true;
            // "Auto detect" is index 0. The other panel types follow in the order listed, so
            // index-based code depends on this order.
            this.cbx_pdx_cp_type.Items.AddRange(new object[] {
            "Auto detect",
            "SP",
            "EVO",
            "SP+"});
            this.cbx_pdx_cp_type.Location = new System.Drawing.Point(107, 2);
            this.cbx_pdx_cp_type.Name = "cbx_pdx_cp_type";
            this.cbx_pdx_cp_type.Size = new System.Drawing.Size(85, 21);
            this.cbx_pdx_cp_type.TabIndex = 26;
            this.cbx_pdx_cp_type.SelectedIndexChanged += new System.EventHandler(this.cbx_pdx_cp_type_SelectedIndexChanged);
            // 
            // cbx_pdx_baud
            // 
            this.cbx_pdx_baud.Enabled = false;
            this.cbx_pdx_baud.FormattingEnabled = true;
            // Items are strings, so code needing a numeric baud rate must parse the selected text.
            this.cbx_pdx_baud.Items.AddRange(new object[] {
            "38400",
            "57600"});
            this.cbx_pdx_baud.Location = new System.Drawing.Point(107, 25);
            this.cbx_pdx_baud.Name = "cbx_pdx_baud";
            this.cbx_pdx_baud.Size = new System.Drawing.Size(85, 21);
            this.cbx_pdx_baud.TabIndex = 21;
            // 
            // lb_pdx_bud_t
            // 
            this.lb_pdx_bud_t.AutoSize = true;
            this.lb_pdx_bud_t.Enabled = false;
            this.lb_pdx_bud_t.Location = new System.Drawing.Point(6, 28);
            this.lb_pdx_bud_t.Name = "lb_pdx_bud_t";
            this.lb_pdx_bud_t.Size = new System.Drawing.Size(56, 13);
            this.lb_pdx_bud_t.TabIndex = 25;
            this.lb_pdx_bud_t.Text = "Baud rate:";
            // 
            // lb_pdx_panel_t
            // 
            this.lb_pdx_panel_t.AutoSize = true;
            this.lb_pdx_panel_t.Location = new System.Drawing.Point(6, 5);
            this.lb_pdx_panel_t.Name = "lb_pdx_panel_t";
            this.lb_pdx_panel_t.Size = new System.Drawing.Size(72, 13);
            this.lb_pdx_panel_t.TabIndex = 22;
            this.lb_pdx_panel_t.Text = "Control panel:";
            // 
            // lb_pdx_pc_pass_t
            // 
            this.lb_pdx_pc_pass_t.AutoSize = true;
            this.lb_pdx_pc_pass_t.Location = new System.Drawing.Point(6, 51);
            this.lb_pdx_pc_pass_t.Name = "lb_pdx_pc_pass_t";
            this.lb_pdx_pc_pass_t.Size = new System.Drawing.Size(72, 13);
            this.lb_pdx_pc_pass_t.TabIndex = 21;
            this.lb_pdx_pc_pass_t.Text = "PC password:";
            // 
            // btn_pdx_check_pc_pass
            // 
            this.btn_pdx_check_pc_pass.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_pdx_check_pc_pass.Location = new System.Drawing.Point(9, 211);
            this.btn_pdx_check_pc_pass.Name = "btn_pdx_check_pc_pass";
            this.btn_pdx_check_pc_pass.Size = new System.Drawing.Size(183, 23);
            this.btn_pdx_check_pc_pass.TabIndex = 20;
            this.btn_pdx_check_pc_pass.Text = "Try to connect to the control panel";
            this.btn_pdx_check_pc_pass.UseVisualStyleBackColor = true;
            this.btn_pdx_check_pc_pass.Click += new System.EventHandler(this.btn_pdx_check_pc_pass_Click);
            // 
            // tb_pdx_pc_pass
            // 
            this.tb_pdx_pc_pass.Location = new System.Drawing.Point(107, 48);
            this.tb_pdx_pc_pass.Name = "tb_pdx_pc_pass";
            this.tb_pdx_pc_pass.Size = new System.Drawing.Size(85, 20);
            this.tb_pdx_pc_pass.TabIndex = 11;
            this.tb_pdx_pc_pass.Text = "0000";
            // 
            // btn_set_default
            // 
            this.btn_set_default.Enabled = false;
            this.btn_set_default.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_set_default.Location = new System.Drawing.Point(377, 597);
            this.btn_set_default.Name = "btn_set_default";
            this.btn_set_default.Size = new System.Drawing.Size(157, 23);
            this.btn_set_default.TabIndex = 21;
            this.btn_set_default.Text = "Set defaults";
            this.btn_set_default.UseVisualStyleBackColor = true;
            this.btn_set_default.Click += new System.EventHandler(this.btn_set_default_Click);
            // 
            // gbx_tpl
            // 
            this.gbx_tpl.Controls.Add(this.btn_tpl_load);
            this.gbx_tpl.Controls.Add(this.btn_tpl_save);
            this.gbx_tpl.Location = new System.Drawing.Point(3, 541);
            this.gbx_tpl.Name = "gbx_tpl";
            this.gbx_tpl.Size = new System.Drawing.Size(200, 80);
            this.gbx_tpl.TabIndex = 45;
            this.gbx_tpl.TabStop = false;
            this.gbx_tpl.Text = "Template";
            // 
            // btn_tpl_load
            // 
            this.btn_tpl_load.Enabled = false;
            this.btn_tpl_load.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_tpl_load.Location = new System.Drawing.Point(9, 47);
            this.btn_tpl_load.Name = "btn_tpl_load";
            this.btn_tpl_load.Size = new System.Drawing.Size(183, 23);
            this.btn_tpl_load.TabIndex = 47;
            this.btn_tpl_load.Text = "Load settings from file";
            this.btn_tpl_load.UseVisualStyleBackColor = true;
            this.btn_tpl_load.Click += new System.EventHandler(this.btn_tpl_load_Click);
            // 
            // btn_tpl_save
            // 
            this.btn_tpl_save.Enabled = false;
            this.btn_tpl_save.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_tpl_save.Location = new System.Drawing.Point(9, 22);
            this.btn_tpl_save.Name = "btn_tpl_save";
            this.btn_tpl_save.Size = new System.Drawing.Size(183, 23);
            this.btn_tpl_save.TabIndex = 46;
            this.btn_tpl_save.Text = "Save settings to file";
            this.btn_tpl_save.UseVisualStyleBackColor = true;
            this.btn_tpl_save.Click += new System.EventHandler(this.btn_tpl_save_Click);
            // 
            // tmr_usb_scan
            // 
            this.tmr_usb_scan.Tick += new System.EventHandler(this.tmr_usb_scan_Tick);
            // 
            // tmr_test
            // 
            this.tmr_test.Enabled = true;
            // Enabled at design time, so the timer ticks every 500 ms (twice a second) without any
            // other code starting it.
            this.tmr_test.Interval = 500;
            this.tmr_test.Tick += new System.EventHandler(this.tmr_test_Tick);
            // 
            // chb_show_inz
            // 
            this.chb_show_inz.AutoSize = true;
            this.chb_show_inz.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            // The right edge, 191+12=203, lines up with the panels. The box starts hidden, so its
            // CheckedChanged handler runs only after code makes it visible and it is clicked.
            this.chb_show_inz.Location = new System.Drawing.Point(191, 11);
            this.chb_show_inz.Name = "chb_show_inz";
            this.chb_show_inz.Size = new System.Drawing.Size(12, 11);
            this.chb_show_inz.TabIndex = 6;
            this.chb_show_inz.UseVisualStyleBackColor = true;
            this.chb_show_inz.Visible = false;
            this.chb_show_inz.CheckedChanged += new System.EventHandler(this.chb_show_inz_CheckedChanged);
            // 
            // lb_d_modem
            // 
            this.lb_d_modem.Location = new System.Drawing.Point(9, 47);
            this.lb_d_modem.Name = "lb_d_modem";
            this.lb_d_modem.Size = new System.Drawing.Size(194, 28);
            this.lb_d_modem.TabIndex = 46;
            this.lb_d_modem.Text = "-";
            // 
            // lb_d_online
            // 
            this.lb_d_online.ForeColor = System.Drawing.Color.Red;
            // The right edge, 158+45=203, lines up with the panels' right edge, 3+200=203.
            // TopRight alignment keeps the text against that edge whatever its length.
            this.lb_d_online.Location = new System.Drawing.Point(158, 9);
            this.lb_d_online.Name = "lb_d_online";
            this.lb_d_online.Size = new System.Drawing.Size(45, 13);
            this.lb_d_online.TabIndex = 47;
            this.lb_d_online.Text = "Offline";
            this.lb_d_online.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // usb
            // 
            this.usb.ProductId = 17234;
            this.usb.VendorId = 19282;
            this.usb.OnSpecifiedDeviceArrived += new System.EventHandler(this.usb_OnSpecifiedDeviceArrived);
            this.usb.OnSpecifiedDeviceRemoved += new System.EventHandler(this.usb_OnSpecifiedDeviceRemoved);
            this.usb.OnDeviceArrived += new System.EventHandler(this.usb_OnDeviceArrived);
            this.usb.OnDeviceRemoved += new System.EventHandler(this.usb_OnDeviceRemoved);
            this.usb.OnDataRecieved += new UsbLibrary.DataRecievedEventHandler(this.usb_OnDataRecieved);
            this.usb.OnDataSend += new System.EventHandler(this.usb_OnDataSend);
            // 
            // link_logs
            // 
            this.link_logs.ActiveLinkColor = System.Drawing.Color.Black;
            this.link_logs.LinkColor = System.Drawing.SystemColors.ControlDark;
            this.link_logs.Location = new System.Drawing.Point(206, 602);
            this.link_logs.Name = "link_logs";
            this.link_logs.Size = new System.Drawing.Size(43, 18);
            this.link_logs.TabIndex = 48;
            this.link_logs.TabStop = true;
            this.link_logs.Text = "Logs";
            this.link_logs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_logs_LinkClicked);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            // Every image added to this list is scaled to 16×16 at 8-bit colour depth.
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(865, 632);
            // Controls added earlier sit in front in z-order. Where controls overlap, this order
            // decides which one is drawn on top.
            this.Controls.Add(this.link_logs);
            this.Controls.Add(this.lb_d_online);
            this.Controls.Add(this.lb_d_modem);
            this.Controls.Add(this.chb_show_inz);
            this.Controls.Add(this.gbx_tpl);
            this.Controls.Add(this.btn_set_default);
            this.Controls.Add(this.pnl_pdx_settings);
            this.Controls.Add(this.lb_conn_meth_t);
            this.Controls.Add(this.lb_status);
            this.Controls.Add(this.pnl_wifi);
            this.Controls.Add(this.pnl_rs);
            this.Controls.Add(this.cbx_cp_type);
            this.Controls.Add(this.lb_cp_type_t);
            this.Controls.Add(this.pb_rw);
            this.Controls.Add(this.btn_save);
            this.Controls.Add(this.rb_mode_com);
            this.Controls.Add(this.rb_mode_wifi);
            this.Controls.Add(this.tc_main);
            this.Controls.Add(this.btn_rd);
            this.Controls.Add(this.lb_d_sn);
            this.Controls.Add(this.lb_d_dev);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            // Minimum and maximum are equal, so the user cannot resize the window. The outer size
            // is 16 px wider and 39 px taller than ClientSize (881-865, 671-632). If ClientSize
            // changes, both limits must change with it, or the window is clamped back.
            this.MaximumSize = new System.Drawing.Size(881, 671);
            this.MinimumSize = new System.Drawing.Size(881, 671);
            this.Name = "Form1";
            this.Text = "WL800 Loader";
            // FormClosing runs before the window closes and can still cancel the close. Load runs
            // once, before the form is first shown.
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            // Each container gets ResumeLayout(false), which resumes without an immediate layout
            // pass. PerformLayout then runs one pass for that container. Inner containers are
            // resumed before the form itself, and the form's PerformLayout comes last, so the
            // final pass sees every child settled.
            this.tc_main.ResumeLayout(false);
            this.tp_wifi.ResumeLayout(false);
            this.gbx_wifi_scan.ResumeLayout(false);
            this.gbx_wifi_scan.PerformLayout();
            this.gbx_wifi.ResumeLayout(false);
            this.gbx_wifi.PerformLayout();
            this.tp_ip.ResumeLayout(false);
            this.tp_ip.PerformLayout();
            this.gbx_dns.ResumeLayout(false);
            this.gbx_dns.PerformLayout();
            this.gbx_ip.ResumeLayout(false);
            this.gbx_ip.PerformLayout();
            this.tp_cms.ResumeLayout(false);
            this.tp_cms.PerformLayout();
            this.gbx_cid_f.ResumeLayout(false);
            this.gbx_cid_f.PerformLayout();
            this.gbx_r_hb.ResumeLayout(false);
            this.gbx_r_hb.PerformLayout();
            this.gbx_r_ch2.ResumeLayout(false);
            this.gbx_r_ch2.PerformLayout();
            this.gbx_r_ch1.ResumeLayout(false);
            this.gbx_r_ch1.PerformLayout();
            this.tp_as.ResumeLayout(false);
            this.gbx_as.ResumeLayout(false);
            this.gbx_as.PerformLayout();
            this.pnl_tcp_serv.ResumeLayout(false);
            this.tp_remote.ResumeLayout(false);
            this.tp_remote.PerformLayout();
            this.gb_rs.ResumeLayout(false);
            this.gb_rs.PerformLayout();
            this.tp_io.ResumeLayout(false);
            this.tp_io.PerformLayout();
            this.tp_names.ResumeLayout(false);
            this.tp_names.PerformLayout();
            this.tp_test_auto.ResumeLayout(false);
            this.gbx_gamyba.ResumeLayout(false);
            this.gbx_gamyba.PerformLayout();
            this.tp_test.ResumeLayout(false);
            this.tp_test.PerformLayout();
            this.tp_log.ResumeLayout(false);
            this.tp_log.PerformLayout();
            this.gbx_log_ss.ResumeLayout(false);
            this.gbx_log_ss.PerformLayout();
            this.gbx_log_s2.ResumeLayout(false);
            this.gbx_log_s2.PerformLayout();
            this.gbx_log_s1.ResumeLayout(false);
            this.gbx_log_s1.PerformLayout();
            this.gbx_log_stat.ResumeLayout(false);
            this.gbx_log_stat.PerformLayout();
            this.gbx_log_ctrl.ResumeLayout(false);
            this.gbx_log_ctrl.PerformLayout();
            this.pnl_rs.ResumeLayout(false);
            this.pnl_rs.PerformLayout();
            this.pnl_wifi.ResumeLayout(false);
            this.pnl_pdx_settings.ResumeLayout(false);
            this.pnl_pdx_settings.PerformLayout();
            this.pnl_dsc_settings.ResumeLayout(false);
            this.pnl_dsc_settings.PerformLayout();
            this.gbx_tpl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

#pragma warning restore 1591
