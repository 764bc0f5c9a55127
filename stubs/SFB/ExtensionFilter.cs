// Stand-in for the Standalone File Browser's ExtensionFilter.
namespace SFB { public struct ExtensionFilter { } }
