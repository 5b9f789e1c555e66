// Stand-in for the Antares.QRCode library: DamageCalculator names the namespace and calls nothing in it.
namespace Antares.QRCode
{
}
