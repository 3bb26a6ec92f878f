/*
 * Modes the add-product page can run in, numbered from zero.
 */
namespace ConfigR.Common.Constants
{
	public enum EAddProductBLEPageMode
	{
		NewProduct = 0,
		JustConnecting,
		Firmware,
		FirmwareComplete
	}
}
