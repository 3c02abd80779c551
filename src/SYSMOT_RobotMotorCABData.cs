using System;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
	// Data

	/// <summary>
	/// CABData in structwrapper to conform to the rest of the class
	/// </summary>
	internal struct RobSMBControllerDataFP
	{	
		/// <summary>
		/// Any nonzero value counts as valid; the five bytes below and the low number are only read
		/// when this flag is nonzero.
		/// </summary>
		private int	_cabinetSerialNumberValid;
		/// <summary>
		/// Only the first four bytes are used to build the serial number; the fifth is never read.
		/// </summary>
		private byte _cbyte0, _cbyte1, _cbyte2, _cbyte3, _cbyte4;
		private int	_cabinetSerialNumberLow;
		private RobSMBStatus _cabinetSISStatus;
		private RobSMBStatus _cabinetABSACCStatus;
		private RobSMBStatus _cabinetCalibStatus;

		private int	_sensorSerialNumberValid;
		private byte _sbyte0, _sbyte1, _sbyte2, _sbyte3, _sbyte4;
		private int	_sensorSerialNumberLow;
		private RobSMBStatus _sensorSISStatus;
		private RobSMBStatus _sensorABSACCStatus;
		private RobSMBStatus _sensorCalibStatus;

		public bool CabinetSerialNumberValid { 
			get
			{
				// Zero means no serial number was read, and every cabinet status below then
				// reports NOT_VALID instead of its stored value.
				return _cabinetSerialNumberValid != 0;
			}
		}
		public string CabinetSerialNumber
		{
			get 
			{ 
				try
				{
					// Each byte becomes one character, so four bytes 'A','B','C','D' and a low
					// number of 1234 give "ABCD-1234".
					return CabinetSerialNumberValid ? string.Format("{0}{1}{2}{3}-{4}", (char)_cbyte0, (char)_cbyte1, (char)_cbyte2, (char)_cbyte3, _cabinetSerialNumberLow.ToString()) : string.Empty;
				}
				catch(Exception exc)
				{
					// A failure is passed on to the shared exception helper, and the getter then
					// falls through to an empty string.
					ExceptionHelp.GenerateException(this, "CabinetSerialNumber", exc);
				}
				return string.Empty; 
			}
		}
		
		public RobSMBStatus CabinetSISStatus
		{
			// The stored status is hidden behind NOT_VALID whenever the serial number is not
			// valid, so callers never see stale board data.
			get { return CabinetSerialNumberValid ? _cabinetSISStatus : RobSMBStatus.NOT_VALID; }
		}
		
		public RobSMBStatus CabinetABSACCStatus
		{
			get { return CabinetSerialNumberValid ? _cabinetABSACCStatus : RobSMBStatus.NOT_VALID; }
		}
		
		public RobSMBStatus CabinetCalibStatus
		{
			get { return CabinetSerialNumberValid ? _cabinetCalibStatus : RobSMBStatus.NOT_VALID; }
		}

		public bool SensorSerialNumberValid { 
			get
			{
				// Same rule as the cabinet flag: zero means invalid and the sensor statuses report
				// NOT_VALID.
				return _sensorSerialNumberValid != 0;
			}
		}
		public string SensorSerialNumber
		{
			get 
			{ 
				try
				{
					// Built the same way as the cabinet number: four byte characters, a dash, then
					// the decimal low number.
					return SensorSerialNumberValid ? string.Format("{0}{1}{2}{3}-{4}", (char)_sbyte0, (char)_sbyte1, (char)_sbyte2, (char)_sbyte3, _sensorSerialNumberLow.ToString()) : string.Empty;
				}
				catch(Exception exc)
				{
					ExceptionHelp.GenerateException(this, "SensorSerialNumber", exc);
				}
				return string.Empty; 
			}
		}
		
		public RobSMBStatus SensorSISStatus
		{
			get { return SensorSerialNumberValid ? _sensorSISStatus : RobSMBStatus.NOT_VALID; }
		}
		
		public RobSMBStatus SensorABSACCStatus
		{
			get { return SensorSerialNumberValid ? _sensorABSACCStatus : RobSMBStatus.NOT_VALID; }
		}
		
		public RobSMBStatus SensorCalibStatus
		{
			get { return SensorSerialNumberValid ? _sensorCalibStatus : RobSMBStatus.NOT_VALID; }
		}

		/// <summary>
		/// If CSRDA, the value will be 0. Else the value is from 1..4, defines which drive module is used.
		/// </summary>
		private int	_driveModule;
		/// <summary>
		/// Returned as stored, with no check against the 0..4 range or the validity flags.
		/// </summary>
		public int	DriveModule   { get { return _driveModule; } } 

		/// <summary>
		/// If CSRDA, the value will be 0. Else the value is from 0..7, defines which measurement link is used.
		/// </summary>
		private int	_measurement_link;
		public int	MeasurementLink   { get { return _measurement_link; } } 

		/// <summary>
		/// If CSRDA, the value will be 0. Else the value is from 0..15, defines which measurement board is used.
		/// </summary>
		private int	_measurement_board;
		public int	MeasurementBoard   { get { return _measurement_board; } } 

		private RobSMBStatus _cabinetAxisCalibStatus;
		
		public RobSMBStatus CabinetAxisCalibStatus
		{
			// Gated on the cabinet flag like the other cabinet statuses.
			get { return CabinetSerialNumberValid ? _cabinetAxisCalibStatus : RobSMBStatus.NOT_VALID; }
		}
		
		private RobSMBStatus _sensorAxisCalibStatus;
		
		public RobSMBStatus SensorAxisCalibStatus
		{
			// Gated on the sensor flag, not the cabinet flag.
			get { return SensorSerialNumberValid ? _sensorAxisCalibStatus : RobSMBStatus.NOT_VALID; }
		}
	}

	/// <summary>
	/// Selects where the SMB data is read from.
	/// </summary>
	internal enum RobSMBControllerSelector
	{
		RobSMBControllerData_SMBboard = 0,
		/// <summary>
		/// The values are explicit, so keep them unchanged when other code stores or compares them
		/// as numbers.
		/// </summary>
		RobSMBControllerData_Controller = 1
	}

	/// <summary>
	/// Status of a data item stored in the cabinet or on the sensor board.
	/// </summary>
	internal enum RobSMBStatus
	{
		/// <summary>
		/// NOT_VALID is also what the status getters return when the matching serial number is
		/// invalid.
		/// </summary>
		VALID = 0,
		VALID_NOT_EQUAL = 1,
		NOT_VALID = 2,
		NOT_USED = 3
	}
}
