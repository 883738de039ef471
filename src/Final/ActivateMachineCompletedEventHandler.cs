namespace Final
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
	public delegate void ActivateMachineCompletedEventHandler(object sender, ActivateMachineCompletedEventArgs e);
}
