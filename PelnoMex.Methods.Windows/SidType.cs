namespace PelnoMex.Methods.Windows {
    /// <summary>
    /// Windows' SID_NAME_USE, as WMI's Win32_UserAccount.SIDType reports it.
    /// </summary>
    public enum SidType {
        SidTypeUser = 1
    }
}
