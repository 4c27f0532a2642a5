/*
 * Builds typed bindings from a PrivacyPolicyViewModel to the privacy policy page: one two-way bool
 * for the acceptance flag, and two read-only bindings for the continue and abandon commands. Each
 * factory returns a new binding. Its getter reads the property directly, and its single handler
 * entry names the property to watch for change notices on the view model itself.
 */
namespace LannoTro.Views
{
    public partial class PrivacyPolicyView : global::LannoTro.Controls.AppContentPage
	{
		/// <summary>
		/// The setter lambda lets this binding write back, so toggling the bound control assigns
		/// PrivacyAccepted on the view model. The true paired with the getter's value marks that
		/// read as resolved.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase CreatePrivacyAcceptedBinding (global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
				{
			var tBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.PrivacyPolicyViewModel, bool> (
				(global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, (bool Value, bool Handled)>)((viewModel) => (viewModel.PrivacyAccepted, true)),
				(viewModel, value) => viewModel.PrivacyAccepted = value,
				new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, object?>, string?>[] {
						new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, object?>, string?> (static (global::LannoTro.ViewModels.PrivacyPolicyViewModel source) => source, "PrivacyAccepted")
							}
							);
			return tBinding;
		}
		/// <summary>
		/// Passing null as the setter makes this binding read-only: the command is only read from
		/// the view model. When a change notice names ContinueCommand, the binding reads the
		/// property again.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase CreateContinueCommandBinding (global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
				{
			var tBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.PrivacyPolicyViewModel, global::System.Windows.Input.ICommand> (
				(global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, (global::System.Windows.Input.ICommand? Value, bool Handled)>)((viewModel) => (viewModel.ContinueCommand, true)),
				null,
				new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, object?>, string?>[] {
						new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, object?>, string?> (static (global::LannoTro.ViewModels.PrivacyPolicyViewModel source) => source, "ContinueCommand")
							}
							);
			return tBinding;
		}
		/// <summary>
		/// Built the same way as the continue binding, but it reads and watches AbandonCommand.
		/// </summary>
		internal static global::Microsoft.Maui.Controls.BindingBase CreateAbandonCommandBinding (global::Microsoft.Maui.Controls.Xaml.BindingExtension @extension)
				{
			var tBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::LannoTro.ViewModels.PrivacyPolicyViewModel, global::System.Windows.Input.ICommand> (
				(global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, (global::System.Windows.Input.ICommand? Value, bool Handled)>)((viewModel) => (viewModel.AbandonCommand, true)),
				null,
				new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, object?>, string?>[] {
						new global::System.Tuple<global::System.Func<global::LannoTro.ViewModels.PrivacyPolicyViewModel, object?>, string?> (static (global::LannoTro.ViewModels.PrivacyPolicyViewModel source) => source, "AbandonCommand")
							}
							);
			return tBinding;
		}
	}
}
