// Stand-in for the Add-in Express enumerations (AddinExpress.MSO) that the add-ins name, under both
// spellings the two add-ins use.
using System;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaWord = 1,
        ohaExcel = 2,
        ohaOutlook = 4
    }

    [Flags]
    public enum ADXRibbons
    {
        adxrWord = 1,
        adxrExcel = 2
    }

    public enum ADXRibbonXControlSize
    {
        adxrcLarge = 1,
        RibbonControlSizeLarge = adxrcLarge
    }

    public enum ADXMsoButtonStyle
    {
        msoButtonIcon = 1,
        adxMsoButtonIcon = msoButtonIcon
    }

    /// <summary>Which Outlook items a command-bar button acts on (the add-in sets it by number).</summary>
    public enum ADXOLItemTypeAction
    {
    }
}
