// The Unity plug-ins that src names only in a using: DoozyUI, ES3Types (Easy Save), PiReceipt and
// Dranolia. Nothing in them is called; each namespace holds one empty internal type so that the
// using resolves.
namespace DoozyUI { internal static class Namespace { } }
namespace ES3Types { internal static class Namespace { } }
namespace PiReceipt { internal static class Namespace { } }
namespace Dranolia { internal static class Namespace { } }
