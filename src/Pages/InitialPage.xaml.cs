/*
 * Code-behind for a page bound to a LoginViewModel that moves focus from alias to user to password
 * as each entry completes, and ignores the back button.
 */
namespace AlvoTia.Pages;

public partial class InitialPage : ContentPage
{
    public InitialPage(LoginViewModel vm)
    {
        try
        {
            InitializeComponent();
            BindingContext = vm;
        }
        catch (Exception ex)
        {
            // Failures are logged, not rethrown, so the page can still be created without its
            // binding context.
            Utils.MyLogger.logger.Error(Utils.MyLogger.BuildMessage("Error al intentar iniciar la app en InitialPage." + ex.Message + ex.InnerException?.Message));
        }
        
    }

    private void txtAlias_Completed(object sender, EventArgs e)
    {
        if (sender == txtAlias)
        {
            txtUser.Focus();
        }
            
    }

    private void txtUser_Completed(object sender, EventArgs e)
    {
        if (sender == txtUser)
        {
            txtPass.Focus();
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so navigation does not leave this page.
        return true;
    }
}
