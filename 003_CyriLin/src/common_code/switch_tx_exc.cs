/*
 * Status values for a switch_tx_exc operation; INVALID is zero, so any unset variable reads
 * INVALID.
 */
namespace CyriLin.common_code
{
	public enum switch_tx_exc
	{
		INVALID,
		RUN,
		DONE,
		SLAVE_FAIL,
		BLE_ERROR,
		TIMEOUT
	}
}
