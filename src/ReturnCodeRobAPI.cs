namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// The return codes of the controller's RobAPI that the SDK tells apart. A GeneralException
    /// for a controller error carries one of them as its HResult.
    /// </summary>
    public enum ReturnCodeRobAPI
    {
        InvalidController = unchecked((int)0xC0040401),
        InvalidP1 = unchecked((int)0xC0040402),
        InvalidP2 = unchecked((int)0xC0040403),
        ConnectionDisabled = unchecked((int)0xC0040404),
        ObjectNotDeclared = unchecked((int)0xC0040405),
        ObjectFull = unchecked((int)0xC0040406),
        NoPermission = unchecked((int)0xC0040407),
        NotFound = unchecked((int)0xC0040408),
    }
}
