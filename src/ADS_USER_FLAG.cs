namespace UOFF
{
    /// <summary>
    /// Bits of the ADSI attribute userFlags that SetUserAccountFlags combines.
    /// </summary>
    public enum ADS_USER_FLAG
    {
        ADS_UF_PASSWD_CANT_CHANGE = 0x0040,
        ADS_UF_NORMAL_ACCOUNT = 0x0200,
        ADS_UF_DONT_EXPIRE_PASSWD = 0x10000
    }
}
