namespace SYRONIX
{
    partial class IF304
    {
        /// <summary>
        /// Reale Designer-Variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Alle verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Ändern Sie nicht den Inhalt dieser Methode mit dem Quelltext-Editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IF304));
            this.IP_IF304 = new System.Windows.Forms.Label();
            this.textBox_IP = new System.Windows.Forms.TextBox();
            this.digitalIn = new System.Windows.Forms.Label();
            this.inp2 = new System.Windows.Forms.RadioButton();
            this.inp3 = new System.Windows.Forms.RadioButton();
            this.inp4 = new System.Windows.Forms.RadioButton();
            this.panInput1 = new System.Windows.Forms.Panel();
            this.inp1 = new System.Windows.Forms.RadioButton();
            this.panInput3 = new System.Windows.Forms.Panel();
            this.panInput2 = new System.Windows.Forms.Panel();
            this.panInput4 = new System.Windows.Forms.Panel();
            this.digitalOut = new System.Windows.Forms.Label();
            this.time1 = new System.Windows.Forms.TextBox();
            this.timerOut1 = new System.Windows.Forms.Label();
            this.out2 = new System.Windows.Forms.CheckBox();
            this.timerOut2 = new System.Windows.Forms.Label();
            this.time2 = new System.Windows.Forms.TextBox();
            this.out3 = new System.Windows.Forms.CheckBox();
            this.out4 = new System.Windows.Forms.CheckBox();
            this.timerOut3 = new System.Windows.Forms.Label();
            this.timerOut4 = new System.Windows.Forms.Label();
            this.time3 = new System.Windows.Forms.TextBox();
            this.time4 = new System.Windows.Forms.TextBox();
            this.out1 = new System.Windows.Forms.CheckBox();
            this.adufLeb = new System.Windows.Forms.Label();
            this.text_Aduf = new System.Windows.Forms.TextBox();
            this.setIP = new System.Windows.Forms.Button();
            this.textBox_SetIP = new System.Windows.Forms.TextBox();
            this.labRSin = new System.Windows.Forms.Label();
            this.rsInp = new System.Windows.Forms.TextBox();
            this.labRSout = new System.Windows.Forms.Label();
            this.sendRS = new System.Windows.Forms.Button();
            this.text_RS = new System.Windows.Forms.TextBox();
            this.labRS1in = new System.Windows.Forms.Label();
            this.rs1Inp = new System.Windows.Forms.TextBox();
            this.labRS1out = new System.Windows.Forms.Label();
            this.sendRS1 = new System.Windows.Forms.Button();
            this.text_RS1 = new System.Windows.Forms.TextBox();
            this.labAnalogV = new System.Windows.Forms.Label();
            this.text_AnalogV = new System.Windows.Forms.TextBox();
            this.labAnalogI = new System.Windows.Forms.Label();
            this.text_AnalogI = new System.Windows.Forms.TextBox();
            this.labBar = new System.Windows.Forms.Label();
            this.text_Barcode = new System.Windows.Forms.TextBox();
            this.rep1 = new System.Windows.Forms.Button();
            this.rep2 = new System.Windows.Forms.Button();
            this.rep3 = new System.Windows.Forms.Button();
            this.rep4 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxLicence = new System.Windows.Forms.TextBox();
            this.panInput1.SuspendLayout();
            this.panInput3.SuspendLayout();
            this.panInput2.SuspendLayout();
            this.panInput4.SuspendLayout();
            this.SuspendLayout();
            // 
            // IP_IF304
            // 
            this.IP_IF304.AutoSize = true;
            this.IP_IF304.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.IP_IF304.Location = new System.Drawing.Point(40, 25);
            this.IP_IF304.Name = "IP_IF304";
            this.IP_IF304.Size = new System.Drawing.Size(63, 19);
            this.IP_IF304.TabIndex = 0;
            this.IP_IF304.Text = "IP_IF304";
            // 
            // textBox_IP
            // 
            this.textBox_IP.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.textBox_IP.Location = new System.Drawing.Point(152, 25);
            this.textBox_IP.Name = "textBox_IP";
            this.textBox_IP.ReadOnly = true;
            this.textBox_IP.Size = new System.Drawing.Size(114, 25);
            this.textBox_IP.TabIndex = 1;
            // 
            // digitalIn
            // 
            this.digitalIn.AutoSize = true;
            this.digitalIn.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.digitalIn.Location = new System.Drawing.Point(40, 58);
            this.digitalIn.Name = "digitalIn";
            this.digitalIn.Size = new System.Drawing.Size(93, 19);
            this.digitalIn.TabIndex = 3;
            this.digitalIn.Text = "Digital_Input";
            // 
            // inp2
            // 
            this.inp2.AutoSize = true;
            this.inp2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.inp2.Location = new System.Drawing.Point(21, 6);
            this.inp2.Name = "inp2";
            this.inp2.Size = new System.Drawing.Size(62, 19);
            this.inp2.TabIndex = 4;
            this.inp2.Text = "Input2";
            this.inp2.UseVisualStyleBackColor = true;
            // 
            // inp3
            // 
            this.inp3.AutoSize = true;
            this.inp3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.inp3.Location = new System.Drawing.Point(20, 6);
            this.inp3.Name = "inp3";
            this.inp3.Size = new System.Drawing.Size(62, 19);
            this.inp3.TabIndex = 5;
            this.inp3.Text = "Input3";
            this.inp3.UseVisualStyleBackColor = true;
            // 
            // inp4
            // 
            this.inp4.AutoSize = true;
            this.inp4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.inp4.Location = new System.Drawing.Point(23, 6);
            this.inp4.Name = "inp4";
            this.inp4.Size = new System.Drawing.Size(62, 19);
            this.inp4.TabIndex = 6;
            this.inp4.Text = "Input4";
            this.inp4.UseVisualStyleBackColor = true;
            // 
            // panInput1
            // 
            this.panInput1.Controls.Add(this.inp1);
            this.panInput1.Location = new System.Drawing.Point(152, 58);
            this.panInput1.Name = "panInput1";
            this.panInput1.Size = new System.Drawing.Size(110, 28);
            this.panInput1.TabIndex = 7;
            // 
            // inp1
            // 
            this.inp1.AutoSize = true;
            this.inp1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.inp1.Location = new System.Drawing.Point(29, 6);
            this.inp1.Name = "inp1";
            this.inp1.Size = new System.Drawing.Size(62, 19);
            this.inp1.TabIndex = 3;
            this.inp1.Text = "Input1";
            this.inp1.UseVisualStyleBackColor = true;
            // 
            // panInput3
            // 
            this.panInput3.Controls.Add(this.inp3);
            this.panInput3.Location = new System.Drawing.Point(384, 58);
            this.panInput3.Name = "panInput3";
            this.panInput3.Size = new System.Drawing.Size(110, 28);
            this.panInput3.TabIndex = 8;
            // 
            // panInput2
            // 
            this.panInput2.Controls.Add(this.inp2);
            this.panInput2.Location = new System.Drawing.Point(268, 58);
            this.panInput2.Name = "panInput2";
            this.panInput2.Size = new System.Drawing.Size(110, 28);
            this.panInput2.TabIndex = 9;
            // 
            // panInput4
            // 
            this.panInput4.Controls.Add(this.inp4);
            this.panInput4.Location = new System.Drawing.Point(500, 58);
            this.panInput4.Name = "panInput4";
            this.panInput4.Size = new System.Drawing.Size(110, 28);
            this.panInput4.TabIndex = 10;
            // 
            // digitalOut
            // 
            this.digitalOut.AutoSize = true;
            this.digitalOut.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.digitalOut.Location = new System.Drawing.Point(40, 110);
            this.digitalOut.Name = "digitalOut";
            this.digitalOut.Size = new System.Drawing.Size(105, 19);
            this.digitalOut.TabIndex = 11;
            this.digitalOut.Text = "Digital_Output";
            // 
            // time1
            // 
            this.time1.Location = new System.Drawing.Point(671, 114);
            this.time1.Name = "time1";
            this.time1.Size = new System.Drawing.Size(100, 23);
            this.time1.TabIndex = 13;
            this.time1.Text = "0";
            // 
            // timerOut1
            // 
            this.timerOut1.AllowDrop = true;
            this.timerOut1.AutoSize = true;
            this.timerOut1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.timerOut1.Location = new System.Drawing.Point(404, 115);
            this.timerOut1.Name = "timerOut1";
            this.timerOut1.Size = new System.Drawing.Size(232, 19);
            this.timerOut1.TabIndex = 14;
            this.timerOut1.Text = "Timer_Pulse_Output1(0 to 15 Sec)";
            // 
            // out2
            // 
            this.out2.AutoSize = true;
            this.out2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.out2.Location = new System.Drawing.Point(289, 144);
            this.out2.Name = "out2";
            this.out2.Size = new System.Drawing.Size(73, 19);
            this.out2.TabIndex = 15;
            this.out2.Text = "Output2";
            this.out2.UseVisualStyleBackColor = true;
            // 
            // timerOut2
            // 
            this.timerOut2.AutoSize = true;
            this.timerOut2.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.timerOut2.Location = new System.Drawing.Point(404, 140);
            this.timerOut2.Name = "timerOut2";
            this.timerOut2.Size = new System.Drawing.Size(232, 19);
            this.timerOut2.TabIndex = 16;
            this.timerOut2.Text = "Timer_Pulse_Output2(0 to 15 Sec)";
            // 
            // time2
            // 
            this.time2.Location = new System.Drawing.Point(671, 140);
            this.time2.Name = "time2";
            this.time2.Size = new System.Drawing.Size(100, 23);
            this.time2.TabIndex = 17;
            this.time2.Text = "0";
            // 
            // out3
            // 
            this.out3.AutoSize = true;
            this.out3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.out3.Location = new System.Drawing.Point(289, 169);
            this.out3.Name = "out3";
            this.out3.Size = new System.Drawing.Size(73, 19);
            this.out3.TabIndex = 18;
            this.out3.Text = "Output3";
            this.out3.UseVisualStyleBackColor = true;
            // 
            // out4
            // 
            this.out4.AutoSize = true;
            this.out4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.out4.Location = new System.Drawing.Point(289, 194);
            this.out4.Name = "out4";
            this.out4.Size = new System.Drawing.Size(73, 19);
            this.out4.TabIndex = 19;
            this.out4.Text = "Output4";
            this.out4.UseVisualStyleBackColor = true;
            // 
            // timerOut3
            // 
            this.timerOut3.AutoSize = true;
            this.timerOut3.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.timerOut3.Location = new System.Drawing.Point(404, 167);
            this.timerOut3.Name = "timerOut3";
            this.timerOut3.Size = new System.Drawing.Size(232, 19);
            this.timerOut3.TabIndex = 20;
            this.timerOut3.Text = "Timer_Pulse_Output3(0 to 15 Sec)";
            // 
            // timerOut4
            // 
            this.timerOut4.AutoSize = true;
            this.timerOut4.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.timerOut4.Location = new System.Drawing.Point(404, 193);
            this.timerOut4.Name = "timerOut4";
            this.timerOut4.Size = new System.Drawing.Size(232, 19);
            this.timerOut4.TabIndex = 21;
            this.timerOut4.Text = "Timer_Pulse_Output4(0 to 15 Sec)";
            // 
            // time3
            // 
            this.time3.Location = new System.Drawing.Point(671, 167);
            this.time3.Name = "time3";
            this.time3.Size = new System.Drawing.Size(100, 23);
            this.time3.TabIndex = 22;
            this.time3.Text = "0";
            // 
            // time4
            // 
            this.time4.Location = new System.Drawing.Point(671, 196);
            this.time4.Name = "time4";
            this.time4.Size = new System.Drawing.Size(100, 23);
            this.time4.TabIndex = 23;
            this.time4.Text = "0";
            // 
            // out1
            // 
            this.out1.AutoSize = true;
            this.out1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.out1.Location = new System.Drawing.Point(289, 116);
            this.out1.Name = "out1";
            this.out1.Size = new System.Drawing.Size(73, 19);
            this.out1.TabIndex = 13;
            this.out1.Text = "Output1";
            this.out1.UseVisualStyleBackColor = true;
            // 
            // adufLeb
            // 
            this.adufLeb.AutoSize = true;
            this.adufLeb.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.adufLeb.Location = new System.Drawing.Point(671, 28);
            this.adufLeb.Name = "adufLeb";
            this.adufLeb.Size = new System.Drawing.Size(29, 19);
            this.adufLeb.TabIndex = 24;
            this.adufLeb.Text = "Url";
            // 
            // text_Aduf
            // 
            this.text_Aduf.Location = new System.Drawing.Point(737, 27);
            this.text_Aduf.Name = "text_Aduf";
            this.text_Aduf.ReadOnly = true;
            this.text_Aduf.Size = new System.Drawing.Size(220, 23);
            this.text_Aduf.TabIndex = 25;
            // 
            // setIP
            // 
            this.setIP.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.setIP.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.setIP.Location = new System.Drawing.Point(323, 24);
            this.setIP.Name = "setIP";
            this.setIP.Size = new System.Drawing.Size(143, 23);
            this.setIP.TabIndex = 26;
            this.setIP.Text = "Set IP_IF304";
            this.setIP.UseVisualStyleBackColor = true;
            // 
            // textBox_SetIP
            // 
            this.textBox_SetIP.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.textBox_SetIP.Location = new System.Drawing.Point(500, 23);
            this.textBox_SetIP.Name = "textBox_SetIP";
            this.textBox_SetIP.Size = new System.Drawing.Size(114, 25);
            this.textBox_SetIP.TabIndex = 27;
            // 
            // labRSin
            // 
            this.labRSin.AutoSize = true;
            this.labRSin.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labRSin.Location = new System.Drawing.Point(40, 246);
            this.labRSin.Name = "labRSin";
            this.labRSin.Size = new System.Drawing.Size(184, 19);
            this.labRSin.TabIndex = 28;
            this.labRSin.Text = "RS232C_Input (9600,8,N,1)";
            // 
            // rsInp
            // 
            this.rsInp.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rsInp.Location = new System.Drawing.Point(289, 240);
            this.rsInp.Name = "rsInp";
            this.rsInp.ReadOnly = true;
            this.rsInp.Size = new System.Drawing.Size(524, 25);
            this.rsInp.TabIndex = 29;
            // 
            // labRSout
            // 
            this.labRSout.AutoSize = true;
            this.labRSout.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labRSout.Location = new System.Drawing.Point(40, 291);
            this.labRSout.Name = "labRSout";
            this.labRSout.Size = new System.Drawing.Size(111, 19);
            this.labRSout.TabIndex = 30;
            this.labRSout.Text = "RS232C_Output";
            // 
            // sendRS
            // 
            this.sendRS.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.sendRS.Location = new System.Drawing.Point(181, 291);
            this.sendRS.Name = "sendRS";
            this.sendRS.Size = new System.Drawing.Size(75, 23);
            this.sendRS.TabIndex = 31;
            this.sendRS.Text = "Send";
            this.sendRS.UseVisualStyleBackColor = true;
            // 
            // text_RS
            // 
            this.text_RS.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.text_RS.Location = new System.Drawing.Point(289, 289);
            this.text_RS.Name = "text_RS";
            this.text_RS.Size = new System.Drawing.Size(524, 25);
            this.text_RS.TabIndex = 32;
            // 
            // labRS1in
            // 
            this.labRS1in.AutoSize = true;
            this.labRS1in.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labRS1in.Location = new System.Drawing.Point(40, 341);
            this.labRS1in.Name = "labRS1in";
            this.labRS1in.Size = new System.Drawing.Size(175, 19);
            this.labRS1in.TabIndex = 33;
            this.labRS1in.Text = "RS485_Input (9600,8,N,1)";
            // 
            // rs1Inp
            // 
            this.rs1Inp.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rs1Inp.Location = new System.Drawing.Point(289, 341);
            this.rs1Inp.Name = "rs1Inp";
            this.rs1Inp.ReadOnly = true;
            this.rs1Inp.Size = new System.Drawing.Size(524, 25);
            this.rs1Inp.TabIndex = 34;
            // 
            // labRS1out
            // 
            this.labRS1out.AutoSize = true;
            this.labRS1out.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labRS1out.Location = new System.Drawing.Point(43, 389);
            this.labRS1out.Name = "labRS1out";
            this.labRS1out.Size = new System.Drawing.Size(102, 19);
            this.labRS1out.TabIndex = 35;
            this.labRS1out.Text = "RS485_Output";
            // 
            // sendRS1
            // 
            this.sendRS1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.sendRS1.Location = new System.Drawing.Point(181, 391);
            this.sendRS1.Name = "sendRS1";
            this.sendRS1.Size = new System.Drawing.Size(75, 23);
            this.sendRS1.TabIndex = 36;
            this.sendRS1.Text = "Send";
            this.sendRS1.UseVisualStyleBackColor = true;
            // 
            // text_RS1
            // 
            this.text_RS1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.text_RS1.Location = new System.Drawing.Point(289, 389);
            this.text_RS1.Name = "text_RS1";
            this.text_RS1.Size = new System.Drawing.Size(524, 25);
            this.text_RS1.TabIndex = 37;
            // 
            // labAnalogV
            // 
            this.labAnalogV.AutoSize = true;
            this.labAnalogV.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labAnalogV.Location = new System.Drawing.Point(43, 439);
            this.labAnalogV.Name = "labAnalogV";
            this.labAnalogV.Size = new System.Drawing.Size(226, 19);
            this.labAnalogV.TabIndex = 38;
            this.labAnalogV.Text = "Analog_Input_Voltage (Max 10V)";
            // 
            // text_AnalogV
            // 
            this.text_AnalogV.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.text_AnalogV.Location = new System.Drawing.Point(289, 439);
            this.text_AnalogV.Name = "text_AnalogV";
            this.text_AnalogV.ReadOnly = true;
            this.text_AnalogV.Size = new System.Drawing.Size(114, 25);
            this.text_AnalogV.TabIndex = 39;
            // 
            // labAnalogI
            // 
            this.labAnalogI.AutoSize = true;
            this.labAnalogI.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labAnalogI.Location = new System.Drawing.Point(40, 486);
            this.labAnalogI.Name = "labAnalogI";
            this.labAnalogI.Size = new System.Drawing.Size(210, 19);
            this.labAnalogI.TabIndex = 40;
            this.labAnalogI.Text = "Analog_Input_Current (20 mA)";
            // 
            // text_AnalogI
            // 
            this.text_AnalogI.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.text_AnalogI.Location = new System.Drawing.Point(289, 486);
            this.text_AnalogI.Name = "text_AnalogI";
            this.text_AnalogI.ReadOnly = true;
            this.text_AnalogI.Size = new System.Drawing.Size(114, 25);
            this.text_AnalogI.TabIndex = 41;
            // 
            // labBar
            // 
            this.labBar.AutoSize = true;
            this.labBar.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.labBar.Location = new System.Drawing.Point(40, 556);
            this.labBar.Name = "labBar";
            this.labBar.Size = new System.Drawing.Size(65, 19);
            this.labBar.TabIndex = 42;
            this.labBar.Text = "Barcode";
            // 
            // text_Barcode
            // 
            this.text_Barcode.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.text_Barcode.Location = new System.Drawing.Point(289, 553);
            this.text_Barcode.Name = "text_Barcode";
            this.text_Barcode.ReadOnly = true;
            this.text_Barcode.Size = new System.Drawing.Size(524, 25);
            this.text_Barcode.TabIndex = 43;
            // 
            // rep1
            // 
            this.rep1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rep1.Location = new System.Drawing.Point(801, 116);
            this.rep1.Name = "rep1";
            this.rep1.Size = new System.Drawing.Size(75, 23);
            this.rep1.TabIndex = 44;
            this.rep1.Text = "Repeat";
            this.rep1.UseVisualStyleBackColor = true;
            // 
            // rep2
            // 
            this.rep2.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rep2.Location = new System.Drawing.Point(801, 140);
            this.rep2.Name = "rep2";
            this.rep2.Size = new System.Drawing.Size(75, 23);
            this.rep2.TabIndex = 45;
            this.rep2.Text = "Repeat";
            this.rep2.UseVisualStyleBackColor = true;
            // 
            // rep3
            // 
            this.rep3.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rep3.Location = new System.Drawing.Point(801, 169);
            this.rep3.Name = "rep3";
            this.rep3.Size = new System.Drawing.Size(75, 23);
            this.rep3.TabIndex = 46;
            this.rep3.Text = "Repeat";
            this.rep3.UseVisualStyleBackColor = true;
            // 
            // rep4
            // 
            this.rep4.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rep4.Location = new System.Drawing.Point(801, 198);
            this.rep4.Name = "rep4";
            this.rep4.Size = new System.Drawing.Size(75, 23);
            this.rep4.TabIndex = 47;
            this.rep4.Text = "Repeat";
            this.rep4.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label1.Location = new System.Drawing.Point(43, 617);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 19);
            this.label1.TabIndex = 48;
            this.label1.Text = "Licence";
            // 
            // textBoxLicence
            // 
            this.textBoxLicence.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.textBoxLicence.Location = new System.Drawing.Point(289, 613);
            this.textBoxLicence.Name = "textBoxLicence";
            this.textBoxLicence.ReadOnly = true;
            this.textBoxLicence.Size = new System.Drawing.Size(524, 25);
            this.textBoxLicence.TabIndex = 49;
            // 
            // IF304
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(980, 666);
            this.Controls.Add(this.textBoxLicence);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rep4);
            this.Controls.Add(this.rep3);
            this.Controls.Add(this.rep2);
            this.Controls.Add(this.rep1);
            this.Controls.Add(this.text_Barcode);
            this.Controls.Add(this.labBar);
            this.Controls.Add(this.text_AnalogI);
            this.Controls.Add(this.labAnalogI);
            this.Controls.Add(this.text_AnalogV);
            this.Controls.Add(this.labAnalogV);
            this.Controls.Add(this.text_RS1);
            this.Controls.Add(this.sendRS1);
            this.Controls.Add(this.labRS1out);
            this.Controls.Add(this.rs1Inp);
            this.Controls.Add(this.labRS1in);
            this.Controls.Add(this.text_RS);
            this.Controls.Add(this.sendRS);
            this.Controls.Add(this.labRSout);
            this.Controls.Add(this.rsInp);
            this.Controls.Add(this.labRSin);
            this.Controls.Add(this.textBox_SetIP);
            this.Controls.Add(this.setIP);
            this.Controls.Add(this.text_Aduf);
            this.Controls.Add(this.adufLeb);
            this.Controls.Add(this.out1);
            this.Controls.Add(this.time4);
            this.Controls.Add(this.time3);
            this.Controls.Add(this.timerOut4);
            this.Controls.Add(this.timerOut3);
            this.Controls.Add(this.out4);
            this.Controls.Add(this.out3);
            this.Controls.Add(this.time2);
            this.Controls.Add(this.timerOut2);
            this.Controls.Add(this.out2);
            this.Controls.Add(this.timerOut1);
            this.Controls.Add(this.time1);
            this.Controls.Add(this.digitalOut);
            this.Controls.Add(this.panInput4);
            this.Controls.Add(this.panInput2);
            this.Controls.Add(this.panInput3);
            this.Controls.Add(this.panInput1);
            this.Controls.Add(this.digitalIn);
            this.Controls.Add(this.textBox_IP);
            this.Controls.Add(this.IP_IF304);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "IF304";
            this.Text = "IF304";
            this.panInput1.ResumeLayout(false);
            this.panInput1.PerformLayout();
            this.panInput3.ResumeLayout(false);
            this.panInput3.PerformLayout();
            this.panInput2.ResumeLayout(false);
            this.panInput2.PerformLayout();
            this.panInput4.ResumeLayout(false);
            this.panInput4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label IP_IF304;
        public System.Windows.Forms.TextBox textBox_IP;
        private System.Windows.Forms.Label digitalIn;
        private System.Windows.Forms.Panel panInput1;
        private System.Windows.Forms.Panel panInput3;
        private System.Windows.Forms.Panel panInput2;
        private System.Windows.Forms.Panel panInput4;
        private System.Windows.Forms.RadioButton inp1;
        private System.Windows.Forms.RadioButton inp2;
        public System.Windows.Forms.RadioButton inp3;
        private System.Windows.Forms.RadioButton inp4;
        private System.Windows.Forms.Label digitalOut;
        private System.Windows.Forms.TextBox time1;
        private System.Windows.Forms.Label timerOut1;
        private System.Windows.Forms.CheckBox out2;
        private System.Windows.Forms.Label timerOut2;
        private System.Windows.Forms.TextBox time2;
        private System.Windows.Forms.CheckBox out3;
        private System.Windows.Forms.CheckBox out4;
        private System.Windows.Forms.Label timerOut3;
        private System.Windows.Forms.Label timerOut4;
        private System.Windows.Forms.TextBox time3;
        private System.Windows.Forms.TextBox time4;
        private System.Windows.Forms.CheckBox out1;
        private System.Windows.Forms.Label adufLeb;
        private System.Windows.Forms.TextBox text_Aduf;
        private System.Windows.Forms.Button setIP;
        private System.Windows.Forms.TextBox textBox_SetIP;
        private System.Windows.Forms.Label labRSin;
        private System.Windows.Forms.TextBox rsInp;
        private System.Windows.Forms.Label labRSout;
        private System.Windows.Forms.Button sendRS;
        private System.Windows.Forms.TextBox text_RS;
        private System.Windows.Forms.Label labRS1in;
        private System.Windows.Forms.TextBox rs1Inp;
        private System.Windows.Forms.Label labRS1out;
        private System.Windows.Forms.Button sendRS1;
        private System.Windows.Forms.TextBox text_RS1;
        private System.Windows.Forms.Label labAnalogV;
        public System.Windows.Forms.TextBox text_AnalogV;
        private System.Windows.Forms.Label labAnalogI;
        private System.Windows.Forms.TextBox text_AnalogI;
        private System.Windows.Forms.Label labBar;
        private System.Windows.Forms.TextBox text_Barcode;
        private System.Windows.Forms.Button rep1;
        private System.Windows.Forms.Button rep2;
        private System.Windows.Forms.Button rep3;
        private System.Windows.Forms.Button rep4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxLicence;
    }
}
