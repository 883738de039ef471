namespace Final
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
	public delegate void CheckLicenseCompletedEventHandler(object sender, CheckLicenseCompletedEventArgs e);
}
