/*
 * Builds a change-address request in one of three modes. A caller picks the mode through one of
 * the three public setters before calling GetNextDataBlock. Each setter records the mode and a
 * 16-bit address, plus a serial number or a model/extended-name string where the mode needs one.
 * GetNextDataBlock sizes the buffer by mode, writes the shared header and the mode byte, then the
 * mode's payload. If no mode was chosen, it throws.
 */
using System;

namespace MelteLor.Calls
{
	public class ChangeDeviceAddressCallObject : CallObject
	{
		private int Address { get; set; }

		public override byte Header_0 { get; set; } = 207;

		public override byte Header_1 { get; set; } = 5;

		/// <summary>
		/// Stays NOT_DEFINED until a setter runs, and in that state GetNextDataBlock throws.
		/// </summary>
		private ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum ChangeDeviceAddressMode { get; set; } = ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.NOT_DEFINED;

		private byte[] SerialNumber { get; set; } = new byte[6];

		private string DeviceModelExtend { get; set; } = "";

		public ChangeDeviceAddressCallObject()
			: base()
		{
		}

		public void ChangeAddressBySerialNumber(int newAddress, byte[] serialNumber)
		{
			this.ChangeDeviceAddressMode = ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_BY_SERIAL_NUMBER;
			this.Address = newAddress;
			// The array reference is kept, not copied. It must hold at least six bytes when the
			// block is built.
			this.SerialNumber = serialNumber;
		}

		public void ChangeAllAddresses(int startAddress)
		{
			this.ChangeDeviceAddressMode = ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_ALL_ADDRESSES;
			this.Address = startAddress;
		}

		public void ChangeAllAddressesForModel(int startAddress, string model, string extendedName)
		{
			this.ChangeDeviceAddressMode = ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_ALL_BY_MODEL;
			// The two parts are joined with a slash; for example, model X1 and name B give X1/B.
			this.DeviceModelExtend = $"{model}/{extendedName}";
			this.Address = startAddress;
		}

		public override byte[] GetNextDataBlock()
		{
			switch (this.ChangeDeviceAddressMode)
			{
			case ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_BY_SERIAL_NUMBER:
				// Every mode starts with 13 bytes of header, command and mode. The serial-number
				// mode adds 2 address bytes and 6 serial bytes (21 in all). The all-addresses mode
				// adds only 2 address bytes (15). The by-model mode adds 2 address bytes and up to
				// 20 bytes of model text (35).
				this.dataBuffer = new byte[21];
				break;
			case ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_ALL_ADDRESSES:
				this.dataBuffer = new byte[15];
				break;
			case ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_ALL_BY_MODEL:
				this.dataBuffer = new byte[35];
				break;
			default:
				throw new Exception("Modo de mudança de endereço não definida");
			}
			int i = 0;
			while (i < CallObject.DEFAULT_HEADER.Length)
			{
				this.dataBuffer[i] = CallObject.DEFAULT_HEADER[i];
				i++;
			}
			this.dataBuffer[i++] = this.Header_0;
			this.dataBuffer[i++] = this.Header_1;
			this.dataBuffer[i++] = 0;
			// The enum value is the mode code sent on the wire: 0, 1 or 2.
			this.dataBuffer[i++] = (byte)this.ChangeDeviceAddressMode;
			switch (this.ChangeDeviceAddressMode)
			{
			case ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_BY_SERIAL_NUMBER:
				// The address goes low byte first, and only its low 16 bits are sent; for example,
				// 300 becomes 0x2C, 0x01.
				this.dataBuffer[i++] = (byte)this.Address;
				this.dataBuffer[i++] = (byte)(this.Address >> 8);
				for (int j = 0; j < 6; j++)
				{
					this.dataBuffer[i++] = this.SerialNumber[j];
				}
				break;
			case ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_ALL_ADDRESSES:
				this.dataBuffer[i++] = (byte)this.Address;
				this.dataBuffer[i++] = (byte)(this.Address >> 8);
				break;
			case ChangeDeviceAddressCallObject.ChangeDeviceAddressModeEnum.CHANGE_ALL_BY_MODEL:
			{
				this.dataBuffer[i++] = (byte)this.Address;
				this.dataBuffer[i++] = (byte)(this.Address >> 8);
				// Every byte the helper returns is copied from offset 15 on. The buffer has room
				// for 20 of them, and unused bytes stay zero.
				byte[] _dev_model = CallObject.ExtractC_StringByteArrayFromString(this.DeviceModelExtend);
				for (int len = 0; len < _dev_model.Length; len++)
				{
					this.dataBuffer[i++] = _dev_model[len];
				}
				break;
			}
			default:
				throw new Exception("Modo de mudança de endereço não definida");
			}
			return this.dataBuffer;
		}

		/// <summary>
		/// NOT_DEFINED (255) never reaches the packet, because the first switch throws for it
		/// before the mode byte is written.
		/// </summary>
		public enum ChangeDeviceAddressModeEnum
		{
			NOT_DEFINED = 255,
			CHANGE_BY_SERIAL_NUMBER = 0,
			CHANGE_ALL_ADDRESSES = 1,
			CHANGE_ALL_BY_MODEL = 2
		}
	}
}
