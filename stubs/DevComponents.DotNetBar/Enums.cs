// Stand-in for the enums of DevComponents.DotNetBar (commercial control library, not served by
// any registry): the values the suite's code names.
namespace DevComponents.DotNetBar
{
    public enum eAlertAnimation { None, BottomToTop }
    public enum eBorderType { NoBorder }
    public enum eButtonColor { Office2007WithBackground, OrangeWithBackground }
    public enum eButtonStyle { Default, ImageAndText }
    public enum eDockSide { None, Left, Right, Top, Bottom }
    public enum eDotNetBarStyle { OfficeXP, Office2003, VS2005 }
    public enum eExplorerBarStockStyle { Office2007 }
    public enum eImagePosition { Left, Right }
    public enum eMenuDropShadow { SystemDefault, Show }
    public enum ePopupSide { Default, Left }
    public enum eShortcut { None, F1, CtrlA, CtrlC, CtrlV, CtrlX, CtrlZ, Del, Ins }
    public enum eStyleBorderType { None, Solid }
}
