/*
 * Maps four message kinds to an icon shape and a brush for a message dialog. MessageDialogType
 * keys the kinds by int constants 1 to 4 and turns a type into a Geometry and a Brush. MessageType
 * keeps the raw path markup as plain strings grouped by kind.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace AppPos.ViewsModels
{
    /// <summary>
    /// The constants are plain ints, so callers can pass any int; only these four values select an
    /// icon or colour.
    /// </summary>
    public static class MessageDialogType
    {
        public const int Warning = 1;
        public const int Error = 2;
        public const int Success = 3;
        public const int Confirmation = 4;

        /// <summary>
        /// Parses the path markup into a new Geometry on every call through PathGeometryConverter;
        /// any type other than the four constants returns null.
        /// </summary>
        public static Geometry Get_Data(int Type)
        {
            if (Type == Warning)
                return (Geometry)(new PathGeometryConverter().ConvertFromInvariantString("M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z"));
            else if (Type == Error)
                return (Geometry)(new PathGeometryConverter().ConvertFromInvariantString("M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z"));
            else if (Type == Success)
                return (Geometry)(new PathGeometryConverter().ConvertFromInvariantString("M716,840L272,840L272,328L550,40L589,71Q595,76 598,85Q601,94 601,107L601,117L556,328L855,328Q879,328 897,346Q915,364 915,388L915,469.84Q915,477 916.5,484.5Q918,492 915,499L789,789Q780.12,810.25 759.41,825.13Q738.69,840 716,840ZM332,780L729,780Q729,780 729,780Q729,780 729,780L855,481L855,388Q855,388 855,388Q855,388 855,388L482,388L535,139L332,353L332,780ZM332,353L332,353L332,388L332,388Q332,388 332,388Q332,388 332,388L332,481L332,780Q332,780 332,780Q332,780 332,780L332,780L332,353ZM272,328L272,388L139,388L139,780L272,780L272,840L79,840L79,328L272,328Z"));
            else if (Type == Confirmation)
                return (Geometry)(new PathGeometryConverter().ConvertFromInvariantString("M11.5 2C6.81 2 3 5.81 3 10.5S6.81 19 11.5 19h.5v3c4.86-2.34 8-7 8-11.5C20 5.81 16.19 2 11.5 2zm1 14.5h-2v-2h2v2zm0-3.5h-2c0-3.25 3-3 3-5 0-1.1-.9-2-2-2s-2 .9-2 2h-2c0-2.21 1.79-4 4-4s4 1.79 4 4c0 2.5-3 2.75-3 5z"));

            return null;
        }

        /// <summary>
        /// Warning and Confirmation share the same opaque RGB colour (15, 1, 0), while Error and
        /// Success use named colours; unlike Get_Data, an unknown type returns a Transparent brush
        /// rather than null.
        /// </summary>
        public static Brush Get_Color(int Type)
        {
            if (Type == Warning)
                return (new SolidColorBrush(System.Drawing.Color.FromArgb(15, 1, 0)));
            else if (Type == Error)
                return (new SolidColorBrush(System.Drawing.Color.Red));
            else if (Type == Success)
                return (new SolidColorBrush(System.Drawing.Color.Green));
            else if (Type == Confirmation)
                return (new SolidColorBrush(System.Drawing.Color.FromArgb(15, 1, 0)));

            return (new SolidColorBrush(System.Drawing.Color.Transparent));
        }
    }

    /// <summary>
    /// The strings are ordinary static fields, not constants, so any code can reassign them; every
    /// Color field starts empty.
    /// </summary>
    public static class MessageType
    {
        public static class Warning
        {
            public static string Data = "M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z";
            public static string Color = "";
        }

        public static class Error
        {
            public static string Data = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-2h2v2zm0-4h-2V7h2v6z";
            public static string Color = "";
        }

        public static class Success
        {
            /// <summary>
            /// This Success path differs from the one Get_Data parses for Success, whereas the
            /// Warning, Error and Confirmation strings match Get_Data's.
            /// </summary>
            public static string Data = "M18 7l-1.41-1.41-6.34 6.34 1.41 1.41L18 7zm4.24-1.41L11.66 16.17 7.48 12l-1.41 1.41L11.66 19l12-12-1.42-1.41zM.41 13.41L6 19l1.41-1.41L1.83 12 .41 13.41z";
            public static string Color = "";
        }

        public static class Confirmation
        {
            public static string Data = "M11.5 2C6.81 2 3 5.81 3 10.5S6.81 19 11.5 19h.5v3c4.86-2.34 8-7 8-11.5C20 5.81 16.19 2 11.5 2zm1 14.5h-2v-2h2v2zm0-3.5h-2c0-3.25 3-3 3-5 0-1.1-.9-2-2-2s-2 .9-2 2h-2c0-2.21 1.79-4 4-4s4 1.79 4 4c0 2.5-3 2.75-3 5z";
            public static string Color = "";
        }
    }
}
