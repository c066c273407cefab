using UnityEngine;

enum NGUIFrameStrata : int
{
    // Draw first; generally contain or define background areas
    BACKGROUND = 1,

    // Draw second; what we typically consider "normal" UI panels; checkbuttons, etc
    LOW = 200,
    // Draw after LOW; draws over LOW-level objects that chronologically/spatially coincide
    // Good for buttons, drop-downs, keybind-selectors, scroll-lists, radio buttons, etc
    MEDIUM = 300,
    // Draw after MEDIUM; good to keep things like standard buttons drawn on top of unusual buttons
    HIGH = 400,
    // Even stronger overall draw-priority than HIGH
    DIALOG = 500,


    // Draw absolutely last; should be strictly reserved for frames that need to be atop anything else
    FULLSCREEN = 600
};

public enum ObjAmbig : int
{
    None = 0,
    U3dObj = 1,
    NetObj = 2,
    All = 3
}
