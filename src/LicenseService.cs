using System.Threading;
using System.Timers;

using System.Windows.Forms;

namespace LicenseLib
{
    /// <summary>
    /// A form that rechecks the license every 30 seconds. It calls initMG when the license becomes
    /// valid and releMG when it is lost.
    /// </summary>
    public sealed class LicenseService : Form
    {
        // delegates
        public delegate void DeleInitMG();
        public delegate void DeleReleaseMG();
        private delegate void DeleInitOrCloseMG(bool isValid);

        // delay time
        private const int m_nInterval = 30000;//ms 30 seconds

        // license class
        private DongleLicense m_DongleLicense = new DongleLicense();
        // timer for license checking
        private System.Timers.Timer m_Timer = new System.Timers.Timer(m_nInterval);

        // init and release MG Function
        private DeleInitMG InitializeMG;
        private DeleReleaseMG ReleaseMG;

        // license file path
        private string m_LicenseFile = string.Empty;

        // State of DRIVER
        private bool m_bIsCertified = false;

        /// <summary>
        /// constructor to give functions and license file path
        /// </summary>
        /// <param name="initMG">init DRIVER function</param>
        /// <param name="releMG">release DRIVER function</param>
        /// <param name="licenseFile">license file path</param>
        public LicenseService(DeleInitMG initMG, DeleReleaseMG releMG, string licenseFile)
        {
            InitializeComponent();
            InitializeMG = initMG;
            ReleaseMG = releMG;
            m_LicenseFile = licenseFile;
        }

        /// <summary>
        /// start the thread to check license
        /// </summary>
        /// <returns>true if certificate is valid else false</returns>
        public bool RunLicenseService()
        {
            // The first result only sets state and does not call InitializeMG, so the caller must
            // act on the return value.
            if (m_DongleLicense.CheckLicense(DongleLicense.GetLicenseFromFile(m_LicenseFile)))
                m_bIsCertified = true;
            else
                m_bIsCertified = false;

            // Each call adds another handler, so calling this twice runs the check twice per tick.
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(CheckLicenseOnTimer);

            m_Timer.Enabled = true;
            m_Timer.Start();

            return m_bIsCertified;
        }

        /// <summary>
        /// timer function
        /// </summary>
        /// <param name="obj">object</param>
        /// <param name="args">arguments</param>
        private void CheckLicenseOnTimer(object obj, ElapsedEventArgs args)
        {
           // System.Timers.Timer raises Elapsed on a thread-pool thread, so both delegates run off
           // the UI thread.
           InitOrCloseMG(m_DongleLicense.CheckLicense(DongleLicense.GetLicenseFromFile(m_LicenseFile)));
        }

        /// <summary>
        /// init driver by delegate or not by bool
        /// </summary>
        /// <param name="isValid">valid flag</param>
        private void InitOrCloseMG(bool isValid)
        {
            // The delegates run only when the state changes; a repeated result does nothing.
            if (isValid == true)
            {
                if (!m_bIsCertified)
                {
                    m_bIsCertified = true;
                    InitializeMG();
                }
            }
            else
            {
                if (m_bIsCertified)
                {
                    m_bIsCertified = false;
                    ReleaseMG();
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (m_Timer != null)
            {
                // Stopping the timer here ends further checks once the form closes.
                m_Timer.Stop();
                m_Timer = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "LicenseService";

        }

        private System.ComponentModel.IContainer components;
        #endregion

    }
}
