namespace UI.Toaster
{
}
