/*
 * Drives a Windows Forms test panel for a device reached through a Ttsman connection: it shows
 * digital inputs, serial text, analog readings and a barcode, and writes digital outputs and
 * serial text to the machine as FieldColumn lists. A TTSIF304 instance reports the connection
 * through EventIPIF304, which stores the manager, url, machine type and connected flag in fields.
 * A dedicated thread calls manIP every two seconds to refresh the address box, its color and the
 * licence line. Each man* method that updates controls re-invokes itself on the UI thread through
 * its matching delegate when InvokeRequired is true. Writes are skipped until EventIPIF304 has
 * supplied a manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using solvaZa.machine;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS;
using solvaZa.objectTTS.DB;
using solvaZa;
using solvaZa.file;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

namespace SYRONIX
{
    public partial class IF304 : Form
    {
        /// <summary>
        /// Created in the constructor with EventIPIF304 as its callback; setIP_Click calls its
        /// restart after a new address has been stored.
        /// </summary>
        private TTSIF304? ttsIF304 = null;
        public ConfIP? confIP = null;
        /// <summary>
        /// Signature of the connection callback handed to TTSIF304.
        /// </summary>
        private delegate void IPIF304(Ttsman objMan, string url, string typeMachine, bool isMachineConn);
        /// <summary>
        /// Connection state written by EventIPIF304 and read by manIP and the send methods; objMan
        /// stays null and url empty until the first callback, and setIP_Click resets url and
        /// isMachineConn.
        /// </summary>
        private Ttsman? objMan = null;
        private string url = "";
        private string typeMachine = "";
        private bool isMachineConn = false;

        private IPDelegate delegIP = null;
        private delegate void IPDelegate();

        #region Digital Out 

        private Action<object, EventArgs> out1_CheckedChanged;
        /// <summary>
        /// Maps a pulse time from 0 to 15 to one hex digit by index, so 12 seconds gives "C".
        /// </summary>
        private const string hexad = "0123456789ABCDEF";

        #endregion

        #region DigitalIn
        /// <summary>
        /// Each delegate wraps its own man* method so that method can Invoke itself on the UI
        /// thread.
        /// </summary>
        private DigioDelegate delegDigio = null;
        private delegate void DigioDelegate(string text);
        #endregion

        #region Delagate von Serielle Kommunikation
        private RSDelegate delegRS = null;
        private delegate void RSDelegate(string text);

        private RS1Delegate delegRS1 = null;
        private delegate void RS1Delegate(string text);

        private AnaDelegate delegAna = null;
        private delegate void AnaDelegate(string text);

        private BarDelegate delegBar = null;
        private delegate void BarDelegate(string text);
        #endregion

        /// <summary>
        /// InitializeComponent must run first because the handlers below attach to the controls it
        /// creates; the delegates, TTSIF304 and ConfIP are set up before the polling thread starts,
        /// since its first manIP call uses delegIP and confIP.
        /// </summary>
        public IF304()
        {
            InitializeComponent();
            setIP.Click += setIP_Click;

            out1.CheckedChanged += out_Check;
            out2.CheckedChanged += out_Check;
            out3.CheckedChanged += out_Check;
            out4.CheckedChanged += out_Check;
            rep1.Click += out_Repeat;
            rep2.Click += out_Repeat;
            rep3.Click += out_Repeat;
            rep4.Click += out_Repeat;

            sendRS.Click +=sendRS_Click;
            sendRS1.Click += sendRS1_Click;

            this.FormClosing += IF304_FormClosing;

            #region Serielle_Kommunikation
            delegDigio = new DigioDelegate(manDigio);
            delegRS = new RSDelegate(manRS);
            delegRS1 = new RS1Delegate(manRS1);
            delegAna = new AnaDelegate(manAnalog);
            delegBar = new BarDelegate(manBarcode);
            #endregion

            delegIP = new IPDelegate(this.manIP);
            ttsIF304 = new TTSIF304(this, new IPIF304(this.EventIPIF304));
            confIP = new ConfIP();

            timerIPIF304 = new WorkerIP(this);
            thIPIF304 = new Thread(new ThreadStart(timerIPIF304.runIP));
            thIPIF304.Name = "Thread IPIF304";
            thIPIF304.Start();
        }

        /// <summary>
        /// Flips on every manIP tick, so a disconnected address box alternates between red and gray
        /// every two seconds.
        /// </summary>
        private bool isBlink = false;
        #region IP
        /// <summary>
        /// Runs on the polling thread's two-second tick and marshals itself to the UI thread; any
        /// exception, such as a url without "//", is swallowed and that tick's update is skipped.
        /// </summary>
        private void manIP()
        {
            if (InvokeRequired)
            {
                Invoke(delegIP);
                return;
            }

            try
            {

                if (objMan != null && url.Length > 0)
                {

                    string[] lineUri0 = url.Split(new char[] { '/', '/' });
                    var lineUri = lineUri0[2].Split(new char[] { ':' }, StringSplitOptions.None);
                    this.textBox_IP.Text = lineUri[0];
                    // Green while connected; otherwise the blink flag picks red or gray.
                    if (isMachineConn)
                        this.textBox_IP.BackColor = Color.GreenYellow;

                    else
                    {   
                        if (isBlink) 
                            this.textBox_IP.BackColor = Color.Red;
                        else                        
                            this.textBox_IP.BackColor = Color.Gray;                        
                    }
                    isBlink = !isBlink;
                    this.text_Aduf.Text = url;

                }
                else
                {
                    // Before the first connection event, and after Set IP until the next one, the
                    // address comes from the stored configuration instead.
                    url = confIP.getIp();
                    string[] lineUri0 = url.Split(new char[] { '/', '/' });
                    var lineUri = lineUri0[2].Split(new char[] { ':' }, StringSplitOptions.None);
                    this.textBox_IP.Text = lineUri[0];

                    if (isBlink)
                        this.textBox_IP.BackColor = Color.Red;
                    else
                        this.textBox_IP.BackColor = Color.Gray;
                    isBlink = !isBlink;
                    this.text_Aduf.Text = url;
                }
                // Without a valid licence, the key from SignalState is shown in red so the user
                // can request a pass file.
                if (!SignalState.isFlsecur())
                {
                    string key = SignalState.getKey();
                    textBoxLicence.Text = "key = " + key + "   Request 'pass.txt' from DRAROTIX srls";
                    textBoxLicence.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    textBoxLicence.Text = "Licence OK";
                    textBoxLicence.BackColor = System.Drawing.Color.GreenYellow;
                }
            }

            catch (Exception)
            { }

        }
        #endregion

        #region Digio Simens
        /// <summary>
        /// Reads four characters right to left: position 3 drives Input1 and position 0 drives
        /// Input4, and '0' checks the button, so "0110" checks Input1 and Input4. Each radio button
        /// sits alone in its own panel, so checking one does not clear the others. Input shorter
        /// than four characters throws IndexOutOfRangeException.
        /// </summary>
        public void manDigio(string outDi)
        {
            if (InvokeRequired)
            {
                Invoke(delegDigio, new object[] {outDi});
                return;
            }
            char[] digit = outDi.ToCharArray();
            inp1.Checked = digit[3] == '0';
            inp2.Checked = digit[2] == '0';
            inp3.Checked = digit[1] == '0';
            inp4.Checked = digit[0] == '0';
        }
        /// <summary>
        /// Takes the number from the control name, so out3 gives 3; a name that does not fit this
        /// pattern makes Convert throw, and the change is ignored.
        /// </summary>
        private void out_Check(object sender, EventArgs e)
        {
            try
            {
                CheckBox output = ((CheckBox)sender);
                int index = Convert.ToInt32(output.Name.Replace("out", ""));
                
                send_Out(index, output);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Resends the current state of the matching out checkbox; the lookup by name in
        /// this.Controls works because the checkboxes sit directly on the form.
        /// </summary>
        private void out_Repeat(object sender, EventArgs e)
        {
            try
            {
                int index = Convert.ToInt32(((Button)sender).Name.Replace("rep", ""));
                CheckBox output = (CheckBox)(this.Controls["out" + index.ToString()]);
                send_Out(index, output);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Builds the command from the pulse time box with the same index and writes it to the
        /// device; while objMan is still null the resulting exception is caught and nothing is
        /// sent.
        /// </summary>
        private void send_Out(int index, CheckBox output) 
        {
            try
            {
                TextBox time = time1;
                if (index == 2)
                    time = time2;
                else if (index == 3)
                    time = time3;
                else if (index == 4)
                    time = time4;

                int val = 0;
                string hex = "0";
                // A time outside 0..15, or text that is not a number, resets the box to "0" and
                // sends hex "0".
                try
                {                   
                    val = Convert.ToInt32(time.Text);                    
                    if (val < 0 || val > 15)
                        time.Text = "0";
                    else 
                        hex = hexad.Substring(val, 1);

                }
                catch (Exception) 
                {                    
                    time.Text = "0";
                }




                string act_disact = "";
                // Three characters: '0', the output index and the time digit, so output 2 with 12
                // seconds gives "02C".
                string outValue = "0"+index.ToString()+hex;

                // An unchecked box selects the Output_Act node and a checked one selects
                // Output_Disact.
                if ( !output.Checked)
                {
                    act_disact = "Output_Act";
                }
                else
                {                    
                    act_disact = "Output_Disact";
                }
                List<FieldColumn> li = new List<FieldColumn>();
                FieldColumn fCol = new FieldColumn();

                fCol.nameField = "ns=3;s=Slave.DigitalPort.DigCommand." + act_disact;
                fCol.objField = outValue;
                li.Add(fCol);

                // putMachine receives an empty first argument and the one-field list.
                Machine<StructMachine, object>? machine = objMan.getMachine(typeMachine);
                machine.putMachine("", li);
            }
            catch (Exception)
            { }
        }
        #endregion

        #region SerielleKommunikation

        #region RS

        /// <summary>
        /// Shows received RS232C text, marshalled to the UI thread.
        /// </summary>
        public void manRS(string inRS)
        {
            if (InvokeRequired)
            {
                Invoke(delegRS, new object[] { inRS });
                return;
            }
            this.rsInp.Text = inRS;
        }
        /// <summary>
        /// Sends the text box content unchanged, including an empty string, to the first port's
        /// output node; skipped until a manager is known.
        /// </summary>
        private void sendRS_Click(object sender, EventArgs e)
        {
            string valRS = text_RS.Text;

            List<FieldColumn> li = new List<FieldColumn>();
            FieldColumn fCol = new FieldColumn();

            fCol.nameField = "ns=3;s=Slave.RS232CPort1.RS1DataOut";
            fCol.objField = valRS;
            li.Add(fCol);

            if (objMan == null)
                return;
            Machine<StructMachine, object>? machine = objMan.getMachine(typeMachine);
            machine.putMachine("", li);
        }
        #endregion

        #region RS-485
        public void manRS1(string inRS1)
        {
            if (InvokeRequired)
            {
                Invoke(delegRS1, new object[] { inRS1 });
                return;
            }
            this.rs1Inp.Text = inRS1;
        }
        /// <summary>
        /// Works like sendRS_Click but writes to the RS2DataOut node of the second port.
        /// </summary>
        private void sendRS1_Click(object sender, EventArgs e)
        {
            string valRS = text_RS1.Text;

            List<FieldColumn> li = new List<FieldColumn>();
            FieldColumn fCol = new FieldColumn();

            fCol.nameField = "ns=3;s=Slave.RS232CPort2.RS2DataOut";
            fCol.objField = valRS;
            li.Add(fCol);

            if (objMan == null)
                return;
            Machine<StructMachine, object>? machine = objMan.getMachine(typeMachine);
            machine.putMachine("", li);
        }
        #endregion

        #region Analog
        /// <summary>
        /// Expects at least six characters: characters 2..5 hold the voltage count and characters
        /// from 8 onward hold the current count. Voltage is count * 3.3 * 3.03 / 4096, so 4096
        /// gives about 10 V; current is count * 3.3 / 675840 * 1000, so 4096 gives 20 mA.
        /// Non-numeric text makes Convert.ToInt32 throw to the caller.
        /// </summary>
        public void manAnalog(string inAnalog)
        {
            if (InvokeRequired)
            {
                Invoke(delegAna, new object[] {inAnalog});
                return;
            }

            float k = 3.03f;
            string IN1 = inAnalog.Substring(0, 6);
            int UinNum = Convert.ToInt32(IN1.Substring(2));

            float Vanalog = (float)(UinNum * 3.3 * k) / 4096;
            this.text_AnalogV.Text = (Vanalog).ToString() + " V";

            string IN2 = inAnalog.Substring(6);
            int IinNum = Convert.ToInt32(IN2.Substring(2));
            float Ianalog = (float)(IinNum * 3.3 / 675840) * 1000;
            this.text_AnalogI.Text = (Ianalog).ToString() + " mA";
        }
        #endregion

        #region Barcode
        /// <summary>
        /// Shows the barcode text, marshalled to the UI thread.
        /// </summary>
        public void manBarcode(string inBarcode)
        {
            if (InvokeRequired)
            {
                Invoke(delegBar, new object[] {inBarcode});
                return;
            }
            this.text_Barcode.Text = inBarcode;
        }
        #endregion
        #endregion

        /// <summary>
        /// The connection restarts only when the address passes ipVerify and confIP.updateIP
        /// accepts it. Clearing url and isMachineConn makes manIP show the stored address,
        /// blinking, until the next callback. The input box is emptied in every case.
        /// </summary>
        private void setIP_Click(object sender, EventArgs e)
        {
            string ip = textBox_SetIP.Text;
            if (ipVerify(ip))
            {
                if (confIP.updateIP(ip))
                {
                    ttsIF304.restart();
                    textBox_SetIP.Text = ip;                 
                    url = "";
                    isMachineConn = false;
                }

            }
            textBox_SetIP.Text = "";

        }
        /// <summary>
        /// Requires exactly three dots before the last part, and every part must be a number from 0 to 255.
        /// Fewer dots return false.
        /// </summary>
        private bool ipVerify(string ips)
        {
            // Convert.ToByte throws OverflowException for parts above 255 or below 0, and the
            // catch turns that into false, so ipN serves only as this range check. Setting i to 2
            // ends the loop after a missing dot. A fifth part fails because "4.5" is not an
            // integer, so "1.2.3.4.5" returns false.
            bool ret = true;
            byte[] ipN = new byte[4];
            try
            {
                int st = 0;
                int last = 0;
                for (int i = 0; i < 3; i++)
                {
                    int p = ips.IndexOf(".", st);
                    if (p != -1)
                    {
                        last = Convert.ToInt32(ips.Substring(st, p - st));
                        ipN[i] = Convert.ToByte(last);
                        st = p + 1;
                    }
                    else
                    {
                        ret = false;
                        i = 2;
                    }
                }
                last = Convert.ToInt32(ips.Substring(st));
                ipN[3] = Convert.ToByte(last);
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Stores the values TTSIF304 reports; manIP reads them on its next tick.
        /// </summary>
        private void EventIPIF304(Ttsman? objMan, string url, string typeMachine, bool isMachineConn)
        {
            this.objMan = objMan;
            this.url = url;
            this.typeMachine = typeMachine;
            this.isMachineConn = isMachineConn;

        }

        #region TimeWorker
        /// <summary>
        /// Holds the form and loops forever, calling manIP and then sleeping 2000 ms; the
        /// Synchronized attribute locks the WorkerIP instance for the whole run.
        /// </summary>
        private class WorkerIP
        {
            IF304 if304;
            public WorkerIP(IF304 if304)
            {
                this.if304 = if304;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public void runIP()
            {
                for (;;)
                {
                    if304.manIP();
                    Thread.Sleep(2000);
                }
            }
        }
        private WorkerIP? timerIPIF304 = null;
        private Thread thIPIF304 = null;
        #endregion


        /// <summary>
        /// The polling thread is a foreground thread that never returns, so Environment.Exit ends
        /// the whole process instead of waiting for that thread.
        /// </summary>
        public void IF304_FormClosing(Object sender, FormClosingEventArgs e)
        {
            System.Environment.Exit(0);
        }

       
    }
}
