// Namespaces that files of part 005 import with a `using` line but that hold no type the build
// has: declared empty so that those lines resolve.
namespace ZALRAZO.Unity.Attributes { }
namespace ZALRAZO.Unity.Localization { }
namespace ZALRAZO.Unity.Plugins { }
namespace ZALRAZO.Unity.XR.Addons { }
namespace ZALRAZO.Unity.XR.Core.UI { }
namespace ZALRAZO.Unity.XR.UI.UIListLayout { }
namespace ZALRAZO.Unity.Activity.Settings { }
namespace ZALRAZO.Unity.Activity.UI.Pages { }
