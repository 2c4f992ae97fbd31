/*
 * Gathers Int32 constants named as exit codes for the sync code, with one success value and
 * seventeen failure values, each distinct, and no methods or state.
 */
using System;

namespace ELROVAN.TelneZo.Sync
{
    static class ExceptionOperations
    {
        /// <summary>
        /// Success is 0xFF rather than 0, which keeps it apart from the failure range.
        /// </summary>
        public const Int32 EXITCODE_SUCCESS = 0xFF;
        /// <summary>
        /// Failure values climb by one from 0x1 to 0x11, with no gaps.
        /// </summary>
        public const Int32 EXITCODE_FAILEDINIT = 0x1;
        public const Int32 EXITCODE_FAILEDPROCESSSYNCTASK = 0x2;
        public const Int32 EXITCODE_FAILEDSTARTSYNCRONIZE = 0x3;
        public const Int32 EXITCODE_FAILEDADDRESULTLOGITEM = 0x4;
        public const Int32 EXITCODE_FAILEDPROCESSSYNCDOCUMENT = 0x5;
        public const Int32 EXITCODE_FAILEDAPPLIEDCHANGEEVENT = 0x6;
        public const Int32 EXITCODE_FAILEDSKIPPEDCHANGEEVENT = 0x7;
        public const Int32 EXITCODE_FAILEDSETINITIALSTATE = 0x8;
        public const Int32 EXITCODE_FAILEDGETSYNCID = 0x9;
        public const Int32 EXITCODE_FAILEDSTARTSYNCPROVIDER = 0xA;
        public const Int32 EXITCODE_FAILEDDIRECTORYNOTFOUND = 0xB;
        public const Int32 EXITCODE_FAILEDDETECTEDCHANGESEVENT = 0xC;
        public const Int32 EXITCODE_FAILEDCOPYINGFILE = 0xD;
        public const Int32 EXITCODE_FAILEDUPDATESTATUSITEM = 0xE;
        public const Int32 EXITCODE_FAILEDSESSIONPROGRESS = 0xF;
        /// <summary>
        /// This is a separate value from FAILEDCOPYINGFILE at 0xD, despite the close name.
        /// </summary>
        public const Int32 EXITCODE_FAILEDCOPYFILE = 0x10;
        public const Int32 EXITCODE_FAILEDAPPLYINGCHANGEEVENT = 0x11;
    }
}
