namespace LANNOTRA
{
    // An I/O module on the network
    public class CModule
    {
        /// <summary>
        /// Sets the reply length: two hex digits per 8 channels or part of 8, so 12 channels gives
        /// 4.
        /// </summary>
        public int diCh;      // number of DI channels
        public int address;   // DCON address, 0 to 255
    }
}
