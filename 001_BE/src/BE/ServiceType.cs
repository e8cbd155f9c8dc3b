namespace BE
{
    /// <summary>Service families a listener subscribes to (AddServiceInfoListenerReq's first argument).</summary>
    public enum ServiceType : ushort
    {
        SLOT = 18,
    }
}
