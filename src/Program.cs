/*
 * Runs the process as a message-loop application with no form. It raises the priority, sets
 * process-wide COM security, records the start in the registry, and initializes and logs
 * IPSOPCServer. It then blocks in Application.Run until the loop is told to exit, after which it
 * records the end and terminates the server.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace IPSOPC
{
	internal static class Program
	{
		[Flags]
		public enum RpcAuthnLevel
		{
			Default = 0,
			None = 1,
			Connect = 2,
			Call = 3,
			Pkt = 4,
			PktIntegrity = 5,
			PktPrivacy = 6,
		}

		public enum RpcImpLevel
		{
			Default = 0,
			Anonymous = 1,
			Identify = 2,
			Impersonate = 3,
			Delegate = 4,
		}

		[Flags]
		public enum EoAuthnCap
		{
			None = 0x00,
			MutualAuth = 0x01,
			StaticCloaking = 0x20,
			DynamicCloaking = 0x40,
			AnyAuthority = 0x80,
			MakeFullSIC = 0x100,
			Default = 0x800,
			SecureRefs = 0x02,
			AccessControl = 0x04,
			AppID = 0x08,
			Dynamic = 0x10,
			RequireFullSIC = 0x200,
			AutoImpersonate = 0x400,
			NoCustomMarshal = 0x2000,
			DisableAAA = 0x1000,
		}

		/// <summary>
		/// Sets process-wide COM security. It has to run before the process marshals any COM
		/// interface, which is why Main calls it first.
		/// </summary>
		[DllImport(@"ole32.dll")]
		public static extern int CoInitializeSecurity(IntPtr pVoid,
				[MarshalAsAttribute(UnmanagedType.I4)] int cAuthSvc,
				IntPtr asAuthSvc, IntPtr pReserved1, RpcAuthnLevel level,
				RpcImpLevel impers, IntPtr pAuthList, EoAuthnCap dwCapabilities,
				IntPtr pReserved3);

		internal static int hCoInitializeSecurity;
		internal static void InitDCOM()
		{
		    // -1 lets COM pick the authentication services. The returned HRESULT is stored but not
		    // checked here.
		    hCoInitializeSecurity = CoInitializeSecurity(
			IntPtr.Zero,
			-1,
			IntPtr.Zero,
			IntPtr.Zero,
			RpcAuthnLevel.Connect,
			RpcImpLevel.Identify,
			IntPtr.Zero,
			EoAuthnCap.None,
			IntPtr.Zero);
		}

		[STAThread]
		static void Main()
		{
			System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
			InitDCOM();
			AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			RegistryLog.StartOPC(DateTime.Now.ToString());
			IPSOPCServer.Initialize(Application.StartupPath, new Version(Application.ProductVersion), Application.CompanyName, Application.ProductName);
			WriteLog.ShowMsg(null, ABB.Robotics.Paint.Logging.Log.Severity.Information, "OPC Start Ver 1.0 ", Application.ProductVersion);
			// With no form, Run returns only when Application.Exit or ExitThread is called.
			Application.Run();
			RegistryLog.EndOPC(DateTime.Now.ToString());
			WriteLog.ShowMsg(null, ABB.Robotics.Paint.Logging.Log.Severity.Information, "OPC End ", Application.ProductVersion);
			IPSOPCServer.Terminate();	
		}

		/// <summary>
		/// Repeats the shutdown steps. On a normal return from Main they run again here, so EndOPC
		/// rewrites the end time and Terminate is reached twice.
		/// </summary>
		static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			RegistryLog.EndOPC(DateTime.Now.ToString());
			WriteLog.ShowMsg(null, ABB.Robotics.Paint.Logging.Log.Severity.Information, "OPC End ", Application.ProductVersion);
			IPSOPCServer.Terminate();
		}
	}
}
