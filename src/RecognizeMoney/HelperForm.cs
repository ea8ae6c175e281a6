using System;
using System.Collections.Generic;
using Hulu;
using System.Threading;
using System.Drawing;
using GlobalParams;
using M_Model;
using CommonHelper.UsedByReadMoney;
using LogFileHelper;

namespace RecognizeMoney
{
	public class HelperForm : IMoney
	{
		public event RecognizeHandle RecognizeEvent;

		/// <summary>
		/// A second call only resets the flags. TimeRead is read once here, so a changed
		/// FormTimeRead needs a stop and start to apply.
		/// </summary>
		public void StartService()
		{
			int lastTime;
			int TimeRead;
			TimeRead = GlobalStatic.Ins.FormTimeRead;
			lastTime = Environment.TickCount;
			this.started = true;
			this.stopRequested = false;
			if (this.readThread == null)
			{
				this.readThread = new Thread(delegate()
				{
					int failCount = 0;
					while (!this.stopRequested)
					{
						if (lastTime + TimeRead > Environment.TickCount)
						{
							Thread.Sleep(2);
							continue;
						}
						// The counter grows on every read attempt, not only on failures, and is
						// cleared whenever an amount is reported.
						failCount++;
						// The counter wraps to 0 before it could pass int.MaxValue.
						if (failCount == int.MaxValue)
						{
							failCount = 0;
						}
						lastTime = Environment.TickCount;
						try
						{
							decimal d = decimal.MinValue;
							// The control is located from its saved position, class and bounds,
							// together with its parent's class, bounds and text.
							string text = CommonHelper.Spy.GetText(new CommonHelper.Spy.WindowInfo
							{
								Point = new CommonHelper.WinAPI.POINT
								{
									X = GlobalStatic.Ins.FormControlPosionNew.X,
									Y = GlobalStatic.Ins.FormControlPosionNew.Y
								},
								Class = GlobalStatic.Ins.FormControlClassNameNew,
								Bounds = GlobalStatic.Ins.FormControlRectangleNew
							}, new CommonHelper.Spy.WindowInfo
							{
								Point = new CommonHelper.WinAPI.POINT
								{
									X = GlobalStatic.Ins.FormControlPosionNew.X,
									Y = GlobalStatic.Ins.FormControlPosionNew.Y
								},
								Class = GlobalStatic.Ins.FormControlParentClassNameNew,
								Bounds = GlobalStatic.Ins.FormControlPatrentRectangleNew,
								Text = GlobalStatic.Ins.FormControlParentTextNew
							});
							text = CharDeal.OnlyNumber(text);
							// Empty or unparsable text becomes decimal.MinValue, the failure
							// marker.
							d = (string.IsNullOrWhiteSpace(text) ? decimal.MinValue : text.ToDecimal(decimal.MinValue));
							if (d == decimal.MinValue)
							{
								// The first five failures pass silently. On the sixth, 0 is
								// reported and failCount resets.
								if (failCount <= 5)
								{
									continue;
								}
								d = decimal.Zero;
							}
							failCount = 0;
							if (this.RecognizeEvent != null)
							{
								this.RecognizeEvent(d, this);
							}
						}
						catch (Exception x)
						{
							LogHelper.Log.Error(CommonHelper.MultiLanguage.GetValue(3570), x);
						}
					}
				});
				this.readThread.Priority = ThreadPriority.Highest;
				this.readThread.IsBackground = true;
				this.readThread.Start();
			}
		}

		public bool FindText(object _obj, out List<object> list)
		{
			list = new List<object>();
			// Any other argument type returns false and leaves the list empty.
			if (!(_obj is M_WindowText))
			{
				return false;
			}
			M_WindowText target = _obj as M_WindowText;
			this.windowText.search(target.FindText, true, target.WindHandle);
			list.AddRange(this.windowText.search_control.ToArray());
			return true;
		}

		public void StopService()
		{
			this.stopRequested = true;
			try
			{
				if (this.readThread != null)
				{
					this.readThread.Abort();
					this.readThread = null;
				}
			}
			catch (Exception x)
			{
				LogHelper.Log.Error(CommonHelper.MultiLanguage.GetValue(94), x);
			}
			if (this.started)
			{
				// This pause only happens if StartService ran at least once.
				Thread.Sleep(100);
			}
		}

		public HelperForm()
		{
			this.windowText = new WindowText();
		}

		private Thread readThread;

		private bool stopRequested;

		private bool started;

		private WindowText windowText;
	}
}
