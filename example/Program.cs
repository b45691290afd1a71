using System.Windows.Forms;
using Core;
using RestoreKey;

namespace Example
{
	/// <summary>
	/// Reads the configuration file named first, reports its sections and writes it to the file named second.
	/// </summary>
	public class Program
	{
		private static void UpdateFile(string msg1, int count, int nb)
		{
			Log.Instance.WriteLine("section " + count + "/" + nb + ": '" + msg1 + "'");
		}

		private static void IncreaseProgressBar(ProgressBar pgb, int value)
		{
			pgb.Value += value;
		}

		public static int Main(string[] args)
		{
			Log.Instance.UseConsole = true;
			Log.Instance.ShowMethod = true;

			ConfigFile config = new ConfigFile();
			if (!config.ReadFile(args[0]))
			{
				return 1;
			}
			// Written before ConvertTextualValues, since an expanded new line would not read back.
			config.Set("", "written", "yes");
			if (!config.WriteFile(args[1]))
			{
				return 1;
			}
			config.ConvertTextualValues();
			Log.Instance.WriteLine(config.Dump());

			UpdateFiLeDelegate update = new UpdateFiLeDelegate(UpdateFile);
			IncreaseProgressBarDelegateHandler increase = new IncreaseProgressBarDelegateHandler(IncreaseProgressBar);
			ProgressBar bar = new ProgressBar();
			bar.Maximum = config.Sections.Count;
			for (int i = 0; i < config.Sections.Count; i++)
			{
				update(config.Sections[i].Name, i + 1, config.Sections.Count);
				increase(bar, 1);
			}
			Log.Instance.WriteLine("progress bar: " + bar.Value + "/" + bar.Maximum);
			return 0;
		}
	}
}
