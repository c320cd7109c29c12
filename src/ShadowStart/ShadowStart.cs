using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace ShadowStart
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			// get command line
			string[] cmdl = Environment.GetCommandLineArgs();
			
			try
			{
				if(cmdl.Length==1)
				{
					MessageBox.Show(String.Format("Starts an application in Shadow Copy mode for updating.\r\n"+
																		"Usage: {0} [-nocopy] [-nodelay] [-noshadow] [-waitexit <processid>] <application path>",
					                System.Reflection.Assembly.GetExecutingAssembly().GetName().Name));
					return;
				}
				
				List<string> cmdlist = new List<string>(cmdl);
				
				
				// delay some seconds to give the old process chance to do his job and quit
				if(cmdlist.Contains("-nodelay")==false)
					System.Threading.Thread.Sleep(2000);
				
				// wait a process exit
				int pos;
				pos = cmdlist.IndexOf("-waitexit");
				if(pos!=-1)
				{
					// A missing or non-numeric id throws here and is reported by the outer
					// handler.
					int pid = Int32.Parse(cmdlist[pos+1]);
					try
					{
						System.Diagnostics.Process proc;
						proc = System.Diagnostics.Process.GetProcessById(pid);
						// Waits at most 600 × 100 ms = 60 seconds, then starts the application
						// anyway.
						for(int i=0; i<600 && proc.HasExited==false; i++)
							System.Threading.Thread.Sleep(100);
					}
					catch(ArgumentException)
					{
						// nothing
					}
					catch(SystemException)
					{
						// process not found, ignoring
					}
				}
				
				
				// check if program exists
				string appfilename;
				// The application path is always the last argument, after any options.
				appfilename = cmdl[cmdl.Length-1];
				if(File.Exists(appfilename)==false)
				{
					MessageBox.Show(String.Format("Application \"{0}\" not found", appfilename));
					return;
				}
				appfilename = System.IO.Path.GetFullPath(appfilename);
				
				// copy the ShadowStart executable to the temp folder and restart from there, unless -nocopy is given
				if(cmdlist.Contains("-nocopy")==false)
				{
					// file path
					string ownpath_temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ShadowStartTemp.exe");
					
					// if already exists, remove
					if(File.Exists(ownpath_temp))
						File.Delete(ownpath_temp);
					
					// Running from a temp copy keeps the original ShadowStart executable unlocked,
					// so an update can replace it.
					File.Copy(Assembly.GetEntryAssembly().Location, ownpath_temp);
					
					string arg;
					// The relaunched copy skips copying and delay, and waits for this process to
					// exit.
					arg = String.Format("-nocopy -nodelay -waitexit {0} \"{1}\"", System.Diagnostics.Process.GetCurrentProcess().Id, appfilename);
					if(cmdlist.Contains("-noshadow")==true)
						arg = "-noshadow "+arg;
					
					System.Diagnostics.Process.Start(ownpath_temp, arg);
					// Exiting at once ends the relaunched copy's wait on this process id early.
					Environment.Exit(0);
					return;
				}
				
				// start the application in a new domain in Shadow Copy mode
				if(cmdlist.Contains("-noshadow")==false)
				{
					AppDomainSetup domainSetup = new AppDomainSetup();
					// With shadow copying, the application's files can be overwritten while it
					// runs.
					domainSetup.ShadowCopyFiles = "true";
					domainSetup.ApplicationBase = Path.GetDirectoryName(appfilename)+Path.DirectorySeparatorChar;
					AppDomain domain = AppDomain.CreateDomain("ShadowStart", null, domainSetup);
					domain.ExecuteAssembly(appfilename);
				}
				else
				{
					// compatible mode
					System.Diagnostics.Process.Start(appfilename);
				}
				
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Shadow Start", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
