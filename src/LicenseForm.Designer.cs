using DeployLX.Licensing.v3;

partial class LicenseForm
{
}
