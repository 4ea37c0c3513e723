/*
 * Entry point that dispatches on the first argument. With -connect, an address and a user name, it
 * reads the password from standard input and blocks until pppd exits; -disconnect stops pppd, and
 * anything else prints usage. Every path ends in Environment.Exit with a code: 0 success, 1 no
 * arguments, 2 wrong -connect argument count, 3 connect failure, 4 disconnect failure, 5 unknown
 * mode, 6 anything else thrown.
 */
using System;
using System.Text;

namespace PPPDProxy
{
	public class Program
	{
		public static void Main(string[] args)
		{
			int returnCode = 0;

			try
			{
				Logger.WriteLine("PPPDProxy launched");

				CmdLineArgsPrint(args);

				if (args.Length < 1)
				{
					UsagePrint();
					returnCode = 1;
				}

				else
				{
					string mode = args[0];

					switch (mode)
					{
						case "-connect":

							// Connect needs exactly mode, address and username, with the password on
							// standard input; extra arguments are rejected too.
							if (args.Length != 3)
							{
								UsagePrint();
								returnCode = 2;
							}

							else
							{
								try
								{
									PPPDProxy pppdProxy = new PPPDProxy();
									// Console.ReadLine returns null at end of input, and Connect
									// rejects that with ArgumentNullException, which gives code 3.
									pppdProxy.Connect(args[1], args[2], Console.ReadLine());
								}

								catch (Exception ex)
								{
									Logger.WriteLine("Exception caught. Message: " + ex.Message + Environment.NewLine + ex.StackTrace);
									returnCode = 3;
								}
							}

							break;

						case "-disconnect":

							try
							{
								PPPDProxy pppdProxy = new PPPDProxy();
								pppdProxy.Disconnect();

								Logger.WriteLine("PPPDProxy: Disconnected");
							}

							catch(Exception ex)
							{
								Logger.WriteLine("Exception caught. Message: " + ex.Message);
								returnCode = 4;
							}

							break;

						default:

							UsagePrint();
							returnCode = 5;
							break;
					}
				}
				
			}
			
			catch (Exception ex)
			{
				// Catches what the inner handlers do not, such as a Logger failure while writing
				// the arguments or while logging a caught error.
				Logger.WriteLine("PPPDProxy.Main(): Exception caught: " + ex.Message);
				returnCode = 6;
			}

			Environment.Exit(returnCode);
		}

		static void CmdLineArgsPrint(string[] args)
		{
			StringBuilder builder = new StringBuilder("PPPDProxy command line arguments: " + Environment.NewLine);

			// Each argument is written quoted on its own tab-indented line.
			for (int i = 0; i < args.Length; ++i)
			{
				// A fourth argument is masked in the log whatever the mode, so a password put there
				// by mistake is not written out.
				if (i == 3)
				{
					builder.Append("\t\"**********\"" + Environment.NewLine);
				}

				else
				{
					builder.Append("\t\"" + args[i] + "\"" + Environment.NewLine);					
				}
			}

			Logger.WriteLine(builder.ToString());
		}

		static void UsagePrint()
		{
			Logger.WriteLine("Usage: pppdproxy -[connect|disconnect] <IPv4> <username> (the password on standard input)");
		}
	}
}
