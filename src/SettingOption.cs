/// <summary>
/// Kind of a setting option; StaticState keeps one. Nothing in the project names a value.
/// </summary>
internal enum SettingOption
{
}
