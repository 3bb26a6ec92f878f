namespace ConfigR.Common.Constants
{
    public enum EFailedBLEReadWriteType
    {
        /// <summary>
        /// Tells whether a characteristic was missing, failed to read or failed to write.
        /// </summary>
        CharacteristicNotDiscovered, CharacteristicFailedRead, //characteristic has not read generally due to some exceptions
        CharacteristicFailedWrite
    }
}
