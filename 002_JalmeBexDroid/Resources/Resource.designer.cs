// Die Ressourcen-Kennungen, wie aapt sie aus Resources/ erzeugt.
namespace JalmeBex.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int FunkSuchen = 0x7f020000;
            public const int Lanviren = 0x7f020001;
            public const int Selbevik = 0x7f020002;
            public const int bon_bonieren = 0x7f020003;
            public const int bon_offen = 0x7f020004;
            public const int bon_tools = 0x7f020005;
            public const int icon = 0x7f020006;
            public const int ja = 0x7f020007;
            public const int nein = 0x7f020008;
        }

        public partial class Id
        {
            public const int sliding_tabs = 0x7f050000;
            public const int toolbar = 0x7f050001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f040000;
            public const int MainTheme_Base = 0x7f040001;
        }
    }
}
