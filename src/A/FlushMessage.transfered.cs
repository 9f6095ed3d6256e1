using System;

using A;


namespace A
{
	/// <summary>
	/// Scans and deletes message leftovers through a service connection opened for each call.
	/// </summary>
	internal class CYX
	{
		private JVL device;
		private NEX items;
		private bool cancelled;

		public CYX(JVL targetDevice)
		{
			// The shared static flag is cleared on construction and set on cancel, so it affects
			// every user of KGX.
			KGX.g = false;
			this.cancelled = false;
			this.device = targetDevice;
			this.items = new NEX();
		}
		public bool I()
		{
			this.cancelled = true;
			KGX.g = true;
			return true;
		}
		/// <summary>
		/// Returns an empty list when the scan fails or the service does not connect; progress
		/// still ends at 100.
		/// </summary>
		public NEX I(LEX progress, AMW cleanedHandler, TMW currentHandler)
		{
			bool succeeded = true;
			this.cancelled = false;
			KGX.g = false;
			this.items.Clear();
            progress.HQ(10);
            try
			{
				using (GWL service = new GWL(this.device))
				{
					bool connected = ((VOL)service).DL();
					if (connected)
					{
                        progress.HQ(30);
                        this.items = KGX.I((RVL)service, HEX.I(488), ZALRELIN.Device.RubbishFileType.SMS, cleanedHandler, currentHandler, HEX.I(22996));
                        progress.HQ(80);
                    }
					else
					{
						succeeded = false;
					}
				}
            }
			catch (Exception ex)
			{
				JKN.I(EEX.I(HEX.I(23013), ex.Message), MKN.DL);
				succeeded = false;
				this.items.Clear();
			}
			finally
			{
				progress.HQ(90);
			}
			progress.HQ(100);
			bool wasCancelled = this.cancelled;
			if (wasCancelled)
			{
				progress.YQ = PRN.IV;
			}
			else
			{
				if (succeeded)
				{
					progress.YQ = PRN.I;
				}
				else
				{
					progress.YQ = PRN.DL;
				}
			}
			return this.items;
		}


		public bool I(NEX items, LEX progress, AMW cleanedHandler, TMW currentHandler)
		{
			bool succeeded = items.Count == 0;
			this.cancelled = false;
			progress.HQ(10);
			try
			{
				using (GWL service = new GWL(device))
				{
					bool connected = ((VOL)service).DL();
					if (connected)
					{
                        progress.HQ(30);
						int step = 70 / Math.Max(1, items.Count);
						int percent = 30;
						foreach (var item in items)
						{
                            IEX info = QFX.I(item);
							bool hasHandler = currentHandler != null;
							if (hasHandler)
							{
								currentHandler(string.Empty, (EMW)info);
							}
							bool stop = this.cancelled;
							if (stop)
							{
								break;
							}
							bool deleted = ((RVL)service).QL(info.DL);
							if (deleted)
							{
								succeeded = true;
							}
							bool notify = deleted && cleanedHandler != null;
							if (notify)
							{
								cleanedHandler(this, (EMW)info);
							}
							bool canStep = percent + step < 100;
							if (canStep)
							{
								percent += step;
							}
							progress.HQ(percent);
						}
					}
					else
					{
						succeeded = false;
						JKN.I(HEX.I(23070), MKN.DL);
					}
				}
			}
			catch (Exception ex)
			{
				JKN.I(EEX.I(HEX.I(23013), ex.Message), MKN.DL);
				succeeded = false;
			}
			bool wasCancelled = this.cancelled;
			if (wasCancelled)
			{
                progress.YQ = PRN.IV;
                // A cancelled run is reported as successful to the caller.
                succeeded = true;
			}
			else
			{
				if (succeeded)
				{
					progress.YQ = PRN.I;
				}
				else
				{
					progress.YQ = PRN.DL;
				}
			}
			return succeeded;
		}
	}
}
