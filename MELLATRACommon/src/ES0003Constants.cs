/*
 * Holds static project-wide settings: the firmware image name and size, packet and bus buffer
 * sizes, progress step, and trace and display limits. The fields are static but not readonly, so
 * any code can change them at run time.
 */
namespace MELLATRA.Common
{
    public class ES0003Constants
    {

        public static string TITLE_PROJECT = "ES9400";
	    public static string BINFILE = "EF000326.bin";
        public static bool FLASHLESS_DEVICE = true;
        public static bool TEST_VIEW_MODE = false;


        public static int BIN_PACKAGE_SIZE = 512; //0x200;
        /// <summary>
        /// 0x6000 is 24576 bytes, which splits into exactly 48 packets of BIN_PACKAGE_SIZE (512).
        /// </summary>
        public static int BINSIZE = (0x6000);
        public static byte FAIL_BIN = 0x03;

        public static int PROGRESSBAR_STEP_SIZE = 10;

        public static int TABLE_BOOT_SIZE = 60;

        public static int CBUS_DATA_TX_BUFFERSIZE = 512;
        public static int CBUS_DATA_RX_BUFFERSIZE = 512;

        public static int SCRIPTHANDLER_DISPLAY_MAXNLINES = 2000;

        public static int TRACEBLOCK_SIZE = 2048;
        public static int TRACEBUF_SIZE = 131072; //128*1024

    }
}
