using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Core
{
	/// <summary>
	/// 将日志信息写入文件中.
	/// </summary>
	/// <remarks>
	/// 不能实例化这个类，只能通过静态的Instance属性获取.
	/// </remarks>	
	public sealed class Log
	{
		/// <summary>
		/// 记录器本身的实例.
		/// </summary>
		private static readonly Log LocalInstance;
		/// <summary>
		/// 记录器用来写文件的流.
		/// </summary>
		private StreamWriter StreamOut;
		/// <summary>
		/// 是否显示日期.
		/// </summary>
		public bool ShowDate;
		/// <summary>
		/// 是否显示线程标识.
		/// </summary>
		public bool ShowThreadID;
		/// <summary>
		/// 显示行号.
		/// </summary>
		public bool ShowLine;
		/// <summary>
		/// 显示方法名.
		/// </summary>
		public bool ShowMethod;
		/// <summary>
		/// 显示文件名.
		/// </summary>
		public bool ShowFile;
		/// <summary>
		/// 输出的行头尾缀的长度.
		/// </summary>
		public int Padding;
		/// <summary>
		/// 是否自动计算输出的行头尾缀的长度.
		/// </summary>
		public bool AutoPadding;
		/// <summary>
		/// 自动计算的行头尾缀的长度.
		/// </summary>
		private int AutoPaddingValue;
		/// <summary>
		/// 是否输出到控制台.
		/// </summary>
		public bool UseConsole;
		static Log() 
		{
			// This is the only instance, since the constructor is private.
			LocalInstance = new Log();
		}
		private Log()
		{
		}

		/// <summary>
		/// Log 的实例.
		/// </summary>
		public static Log Instance
		{
			get {return LocalInstance ;}
		}

		/// <summary>
		/// 打开一个文件用来写日志.
		/// </summary>
		/// <param name="Filename">文件名.</param>
		/// <returns>是否成功。</returns>		
		public bool Open(string Filename)
		{
			StreamWriter Previous = StreamOut;
			try
			{
				StreamOut = new StreamWriter(Filename, false, Encoding.UTF8);
			}
			catch (Exception Error)
			{
				// This is logged before StreamOut is closed and cleared, so the error goes to any
				// previously opened file, or else to the console.
				Instance.WriteLine(Error.ToString());
				Close();
				return false;
			}
			if (Previous != null)
			{
				Previous.Close();
			}
			StreamOut.AutoFlush = false;
			return true;
		}

		public void Close()
		{
			if (StreamOut != null)
			{
				StreamOut.Close();
				StreamOut = null;
			}
		}

		public void Trace()
		{
			// Frame 2 from the private WriteLine is the method that called Trace, so the header
			// names that caller rather than Trace itself.
			WriteLine("### trace ###", 2);
		}
	
		/// <summary>
		/// 将异常中的出错信息写入Log.
		/// </summary>	
		/// <param name="e">异常对象.</param>		
		public void Write(Exception e)
		{
			string tmp = "";

			String NameSpace = "";
			String ClassName = "";
			String MethodName = "";
			String MethodArguments = "";

			StackTrace st = new StackTrace(true);
			if (st.FrameCount > 1)
			{
				// Frame 0 is Write and frame 1 is its caller, the method that reports the
				// exception. With one frame only, the four fields stay empty.
				StackFrame sf = st.GetFrame(1);
				MethodBase mb = sf.GetMethod();
				ParameterInfo[] pis = mb.GetParameters();
				string strPa = "";
				foreach (ParameterInfo pi in pis)
				{
					if (strPa != "")
					{
						strPa += ", ";
					}
					strPa += "[" + pi.ParameterType.Name + "] " + pi.Name;
				}
				// A parameterless method is shown as "No Arguments" rather than an empty string.
				MethodArguments = strPa == "" ? "No Arguments" : strPa;
				NameSpace = mb.ReflectedType.Namespace;
				ClassName = mb.ReflectedType.Name;
				MethodName = mb.Name;
			}

			tmp += "exception:\n";
			tmp += "NameSpace: " + NameSpace + "\n";
			tmp += "ClassName: " + ClassName + "\n";
			tmp += "MethodName: " + MethodName + "\n";
			tmp += "MethodArguments: " + MethodArguments + "\n";
			tmp += "NameSpace: " + NameSpace + "\n";
			tmp += "Source: " + e.Source + "\n";
			tmp += "Type: " + e.GetType().FullName + "\n";
			tmp += "Message: " + e.Message + "\n";
			tmp += "TargetSite: " + e.TargetSite + "\n";	
			tmp += "StackTrace:\n" + e.StackTrace + "\n";	
			if (e.InnerException != null)
			{
				tmp += "InnerException: " + e.InnerException + "\n";
			}

			// This goes through the public overload, so the line header names Write itself. The
			// reporting method appears only in the body.
			WriteLine(tmp);
		}

		/// <summary>
		/// 将一串字符串写入Log.
		/// </summary>
		/// <param name="Message">需要查出的字符串.</param>
		/// <param name="StackFrameSkip">stack skip 的处理.</param>		
		private void WriteLine(string Message, int StackFrameSkip)
		{
			string Str = "";
			
			// stack skip 处理
			StackFrame sf = new StackFrame(StackFrameSkip, true);

			if (ShowDate)
			{
				string Date = "";
				DateTime dt = DateTime.Now;
				Date += dt.Year.ToString() + "/";
				if (dt.Month < 10) Date += "0";
				Date += dt.Month.ToString() + "/";
				if (dt.Day < 10) Date += "0";
				Date += dt.Day.ToString() + " ";
				if (dt.Hour < 10) Date += "0";
				Date += dt.Hour.ToString() + ":";
				if (dt.Minute < 10) Date += "0";
				Date += dt.Minute.ToString() + ":";
				if (dt.Second < 10) Date += "0";
				Date += dt.Second.ToString() + ".";
				int ms = dt.Millisecond;
				// Milliseconds are padded to three digits, for example 7 becomes "007".
				if (ms < 100) Date += "0";
				if (ms < 10) Date += "0";
				Date += ms.ToString();
				Str += Date + ":";
			}	
			if (ShowThreadID)
			{
                Str += "thread(" + Thread.CurrentThread.ManagedThreadId + "):";
			}
			if (ShowFile)
			{
				string FileName = sf.GetFileName();
				Str += Path.GetFileName(FileName) + ":";
			}
			if (ShowMethod)
			{
				string MethodName = sf.GetMethod().Name;
				Str += MethodName + "():";
			}
			if (ShowLine)
			{
				int LineNumber = sf.GetFileLineNumber();
				Str += LineNumber.ToString() + ":";
			}

			// 追加空键.
			if (Str.Length > 0) Str += "  ";

			// 空键处理.
			if (!AutoPadding)
			{
				// 长度不够就补空格.
				if (Str.Length < Padding)
				{	
					// With Padding 30 and a 24-character header, 6 spaces are added. Longer
					// headers are never truncated.
					int PaddingSize = Padding-Str.Length;
					for (int i=0;i<PaddingSize;i++)
					{
						Str += " ";
					}
				}
			}
			else
			{
				// 如果比记录里的要长，就以它为准.
				int PaddingSize = Str.Length;
				// The auto width only grows. A header longer than any before sets the new width
				// and gets no padding. For example, after a 20-character header, a 15-character
				// one gets 5 spaces.
				if (PaddingSize > AutoPaddingValue)
				{
					AutoPaddingValue = PaddingSize;
				}
				else
				{
					// 长度不够就补空格.
					int WhiteSpace = AutoPaddingValue - PaddingSize;
					for (int i=0;i<WhiteSpace;i++)
					{
						Str += " ";
					}
				}
			}

			lock (this)		
			{
				// The file takes precedence over the console. With no file open and UseConsole
				// false, the message is dropped.
				if (StreamOut != null)
				{
					StreamOut.WriteLine(Str + Message);
					// Every line is flushed here, so the AutoFlush setting in Open does not delay
					// output.
					StreamOut.Flush();
				}
				else if (UseConsole)
				{
					Console.WriteLine(Str + Message);
				}
			}
		}
		/// <summary>
		/// 将一串字符串写入Log.
		/// </summary>
		/// <param name="Message">需要查出的字符串.</param>
		public void WriteLine(string Message)
		{
			// Skipping 2 frames passes over this overload and the private one, so the header's
			// file, method and line describe the caller of WriteLine.
			WriteLine(Message, 2);
		}
	}
}
