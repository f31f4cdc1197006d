using System.Collections.Generic;
using Wrench_DataContract.Utilities;

namespace Wrench_DataContract.UICustomization
{
    /// <summary>Custom screen layouts to save, one process each.</summary>
    public class CustomUIRequest : BaseRequest
    {
        public List<CustomUI> customUIs { get; set; }
    }

    /// <summary>One layout: its header (no UI_ID for a new one) and its content.</summary>
    public class CustomUI
    {
        public int? PROCESS_ID { get; set; }
        public UIHeaderInfo uiHeaderInfo { get; set; }
        public string LAYOUT { get; set; }
    }

    /// <summary>A layout's id, name and the screen it is for.</summary>
    public class UIHeaderInfo
    {
        public int? UI_ID { get; set; }
        public string UI_NAME { get; set; }
        public string SCREEN_NAME { get; set; }
    }

    /// <summary>Layouts whose object links to set, one process each.</summary>
    public class UIObjectLinkRequest : BaseRequest
    {
        public List<UIObjectLinks> uiS { get; set; }
    }

    /// <summary>A layout and the whole list of objects it applies to.</summary>
    public class UIObjectLinks
    {
        public int? PROCESS_ID { get; set; }
        public int? UI_ID { get; set; }
        public List<UIObject> uiObjects { get; set; }
    }

    /// <summary>An object, named by its type and id.</summary>
    public class UIObject
    {
        public string OBJECT_TYPE { get; set; }
        public int? OBJECT_ID { get; set; }
    }
}
