/*
 * Holds the unbonded, bonding or bonded state that IBluetoothExtension.GetBondState returns.
 */
namespace ConfigR.Common.Constants
{
    public enum EBondState
    {
        None        = 0,  // BluetoothDevice#BOND_NONE
        Bonding     = 1,  // BluetoothDevice#BOND_BONDING
        Bonded      = 2,  // BluetoothDevice#BOND_BONDED
    }
}
