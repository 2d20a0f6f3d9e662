using System;

namespace ZALRAZO.Unity.PSMove
{
	/// <summary>
	/// One input packet of the PSMove server (96 bytes): bytes 0..10 hold the pad status as in a
	/// detail reply (pad, state, model, connection, battery, 6-byte address), bytes 11..14 the
	/// button mask (Ds3Button bits, little endian).
	/// </summary>
	public class DsPacket
	{
		const int BUTTONS_OFFSET = 11;

		uint _buttons;
		DsDetail _detail;

		public DsDetail Detail
		{
			get { return _detail; }
		}

		/// <summary>
		/// Fills this packet from the received bytes and returns it; null when the data is too
		/// short.
		/// </summary>
		public DsPacket Load(byte[] data)
		{
			if (data == null || data.Length < BUTTONS_OFFSET + 4)
			{
				return null;
			}

			byte[] address = new byte[6];
			Array.Copy(data, 5, address, 0, address.Length);
			_detail = new DsDetail((DsPadId)data[0], (DsState)data[1], (DsModel)data[2], address, (DsConnection)data[3], (DsBattery)data[4]);
			_buttons = BitConverter.ToUInt32(data, BUTTONS_OFFSET);
			if (!BitConverter.IsLittleEndian)
			{
				_buttons = (_buttons >> 24) | ((_buttons >> 8) & 0xFF00) | ((_buttons << 8) & 0xFF0000) | (_buttons << 24);
			}

			return this;
		}

		/// <summary>
		/// True while the button is held in this packet.
		/// </summary>
		public bool Button(Ds3Button button)
		{
			return (_buttons & (uint)button) != 0;
		}
	}
}
