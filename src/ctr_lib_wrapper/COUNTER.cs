using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing;


namespace ctr_lib_wrapper
{
    /// <summary>
    /// Wraps one native counting session. Every call after the constructor passes m_iNumSession
    /// back to the library.
    /// </summary>
    public class COUNTER
    {

        // **************************************
        // CTR API STRUCTURE
        // **************************************
        public struct CTR_PARAMETERS
        {

            public int x1;
            public int x2;
            public int y1;
            public int y2;
            public int mode;   // way1 w1-w2....
            public int maxPeople;   // return 1 if max reached
            public int reset;   // reset counter
            public int peopleMaxHeight;  // max height for people
            public int gain;  //  higher gain then faster but less adapted to lightning chnages
            public int config;   // if configuration is on
        }

        // struct used in by getFencePixVect_  see dll for more informations
        public unsafe struct CTR_FENCE
        {

            public fixed int fence_pix[NB_PIX_MAX];
            public uint nb_pix;
        }

        public const int NB_PIX_MAX = 2000;     // this come from CTR_FENCE  cf: dll


        // ******************************************************************************************
        // // real dll wrapper
        // *******************************************************************************************
        [DllImport("counter_lib_101.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CTR_Init();
        [DllImport("counter_lib_101.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CTR_Close(int iNumSession);

        [DllImport("counter_lib_101.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern bool CTR_setFrame(int iNumSession, CTR_PARAMETERS* processOptions, int* ptrIn, int width, int height);

        [DllImport("counter_lib_101.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CTR_getProcessResults(int iNumSession, int barrier_id, int way);

        [DllImport("counter_lib_101.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern int CTR_getFencePixVect(int iNumSession, CTR_FENCE* fence);

        
        [DllImport("counter_lib_101.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern bool CTR_SetLicence(int iNumSession, int type, char* ac, char* lk , ref bool isLicenseSet);

        public int m_iNumSession = -1;
        public CTR_FENCE m_fence = default(CTR_FENCE);
        public bool CTRInited;

        public bool m_bIsLicenseSet;

        public COUNTER()
        {
            m_iNumSession = CTR_Init();    // nota: CTR_init return 0 if init is not right.... hum     
            
            // 0 (and the initial -1) are failure. In that case CTRInited stays false and
            // ExtractNumberPeople returns false for every frame.
            if (m_iNumSession > 0)
            {
                string mac = license.License.GetMacAddress();
                // Colons are stripped from the stored key before it goes to the library with the
                // MAC address. The result lands in m_bIsLicenseSet, which only drives the
                // on-screen marker.
                string licensekey = license.License.ReadRegeditKey("license_key_ctr").Replace(":","");
                CTR_SetLicence_(m_iNumSession, 3, mac, licensekey, ref m_bIsLicenseSet);  //type 3
                CTRInited = true;
            }

        }

        // wrapper equivqlent to CTR_close
        public bool close_ctr()
        {
            // 0 or -1 means no session was opened, so there is nothing to close and success is
            // reported.
            if (m_iNumSession <= 0) return true;  // not defined to need to close it 

            return CTR_Close(m_iNumSession);

        }

        public int CTR_getProcessResults_(int numSession, int barrier_id, int way)
        {
            return CTR_getProcessResults(numSession, barrier_id, way);
        }

        unsafe public bool CTR_SetLicence_(int numSession, int type, string ac, string lk , ref bool bIsLicenseSet)
        {
            bool ret = false;

            char* cAc = (char*)Marshal.StringToHGlobalAnsi(ac);
            char* cLk = (char*)Marshal.StringToHGlobalAnsi(lk);
       
            ret = CTR_SetLicence(numSession, type, cAc, cLk, ref bIsLicenseSet);
          
            return ret;
        }

        unsafe public bool CTR_setFrame_(int numSession, ref CTR_PARAMETERS opts, Bitmap img)
        {
            
            bool ret = true;

            // Rotate180FlipX is a vertical flip done in place for the library, undone after the
            // call so the caller's bitmap is upright again.
            img.RotateFlip(RotateFlipType.Rotate180FlipX);
            // The buffer goes to the library as int* in the bitmap's own pixel format. It stays
            // locked only for the native call.
            BitmapData bmData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, img.PixelFormat);
            
            // opts is pinned so the library can read it, and write into it, during the call.
            fixed (CTR_PARAMETERS* ptrOpts = &opts)
            {
                ret = CTR_setFrame(numSession, ptrOpts, (int*)bmData.Scan0, img.Width, img.Height);
            }
            
            img.UnlockBits(bmData);
            img.RotateFlip(RotateFlipType.Rotate180FlipX);
      

            return ret;

        }

        unsafe public int CTR_getFencePixVect_(int numSession, ref CTR_FENCE opts)    // p might change after the call...
        {
            fixed (CTR_FENCE* ptop = &opts)
            {
                return CTR_getFencePixVect(numSession, ptop);
            }
        }

        // main reusable wrapper called by CNTR plugin: each frames calls this function to get the number of people incoming...
        public bool ExtractNumberPeople(Bitmap img, CTR_PARAMETERS options,ref int NbPeopleWay1, ref int NbPeopleWay2)
        {
            // options arrives by value, so anything the library writes into it is not seen by the
            // caller. When the session never started, no native call is made.
            if (!CTRInited || !CTR_setFrame_(m_iNumSession, ref options, img))
            {
                return false;
            }

            // Barrier 0 is read for way 1 and way 2. Both values overwrite the caller's counters
            // on every successful frame.
            NbPeopleWay1 = CTR_getProcessResults_(m_iNumSession, 0, 1);
            NbPeopleWay2 = CTR_getProcessResults_(m_iNumSession, 0, 2);


            // Refreshes m_fence for Draw. The returned count is not used; Draw relies on nb_pix
            // instead.
            CTR_getFencePixVect_(m_iNumSession, ref m_fence);

            return true;
        }
    }
}
