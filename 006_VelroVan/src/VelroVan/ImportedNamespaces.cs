// Namespaces that two SetupForm files import (PaintingAndDialogEvents, TransformsAndZones) but take no type from;
// they exist nowhere else in the code, so they are declared here for those using lines.
namespace SSMXServiceLibraries
{
}

namespace SSMXControls
{
}

namespace SMIDrivers
{
}

namespace WxProtocol
{
}
