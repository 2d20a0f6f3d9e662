namespace ZALRAZO.Unity.PSMove
{
	/// <summary>
	/// Status of one pad as the PSMove server reports it.
	/// </summary>
	public class DsDetail
	{
		public DsPadId pad;
		public DsState state;
		public DsModel model;
		public DsConnection mode;
		public DsBattery charge;

		/// <summary>
		/// Bluetooth address of the pad, "00:00:00:00:00:00" form.
		/// </summary>
		public string local;

		public DsDetail(DsPadId pad, DsState state, DsModel model, byte[] address, DsConnection mode, DsBattery charge)
		{
			this.pad = pad;
			this.state = state;
			this.model = model;
			this.mode = mode;
			this.charge = charge;

			string[] parts = new string[address != null ? address.Length : 0];
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = address[i].ToString("X2");
			}
			local = string.Join(":", parts);
		}

		public override string ToString()
		{
			return string.Format("Pad {0} : {1} {2} {3} {4} {5}", pad, model, local, mode, charge, state);
		}
	}
}
