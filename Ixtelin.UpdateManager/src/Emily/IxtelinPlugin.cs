namespace Ixtelin.Emily.Common
{
    public static class IxtelinPlugin
    {
        /// <summary>USB product ID of the Venus device.</summary>
        public const ushort VenusPID = 0x0C01;
    }
}
