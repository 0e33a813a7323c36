/*
 * Plain holder for two status bytes, with no behavior.
 */
namespace com.jalrera.mposapi.model
{
    public class ICC_STATUS
    {
        public byte SW1;
        public byte SW2;
    }
}
