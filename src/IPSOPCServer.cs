/*
 * Sets up the state the rest of the server shares: a data folder named by company and product
 * under common application data, and one OPCServer whose LastClientGone ends the Windows Forms
 * message loop. Initialize must run before Terminate or any read of these two fields, and it then
 * starts language support and the ready timer.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using ici;
using OPCAE;

namespace IPSOPC
{
    public class IPSOPCServer
    {
        public static string strIPSAppDataPath;
        public static OPCServer OPCServer;

        public static void Initialize(string strStartupPath, Version version, string strCompany, string strProduct)
        {
            // For company "IPSOPC" and product "Tests" this gives
            // <CommonApplicationData>/IPSOPC/Tests, as the in-process tests use.
            strIPSAppDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), strCompany, strProduct);
            System.IO.Directory.CreateDirectory(strIPSAppDataPath);

            OPCServer = new OPCServer(strStartupPath, version, strCompany, strProduct);
            // The server lives as long as it has clients, as an out-of-process COM server does.
            OPCServer.LastClientGone += OPCServer_LastClientGone;

            LanguageSupport.Init(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            IPSReady.StartTimer();
        }

        static void OPCServer_LastClientGone(object sender, EventArgs e)
        {
            Application.Exit();
        }

        public static string GetFriendlyNodePath(IciNode node)
        {
            if (node == null)
                return string.Empty;
            return node.Path;
        }

        public static void Terminate()
        {
            // Throws if Initialize has not yet set OPCServer.
            OPCServer.Stop();
        }
    }
}
