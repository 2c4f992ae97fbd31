using System;
using System.Windows.Forms;

namespace ELROVAN.TelneZo.Sync
{
    static class FormatOperations
    {
        public static String FormatBytes(Int64 bytes)
        {
            String[] suffix = { "GB", "MB", "kB", "bytes" };
            Int64 max = (Int64)Math.Pow(1024, suffix.Length - 1);

            for (Int32 i = 0; i < suffix.Length; i++, max /= 1024)
            {
                // Exactly 1024 shows as "1 kB" and 1536 as "1.5 kB". Values below 1, including
                // negatives, fall through to "0 bytes".
                if (bytes >= max)
                {
                    return String.Format("{0:0.##} {1}", (Decimal)bytes / max, suffix[i]);
                }
            }

            return "0 bytes";
        }

        public static String FormatTime(Double seconds)
        {
            String[] suffix = { "uren", "minuten", "seconden" };
            Int64 max = (Int64)Math.Pow(60, suffix.Length - 1);

            for (Int32 i = 0; i < suffix.Length; i++, max /= 60)
            {
                // With the same rule, 90 shows as "1.5 minuten" and 3600 as "1 uren". Values
                // below 1 return "0 seconden".
                if (seconds >= max)
                {
                    return String.Format("{0:0.##} {1}", (Decimal)seconds / max, suffix[i]);
                }
            }

            return "0 seconden";
        }

    }
}
