/*
 * Lets the module give a resolved view its view model.
 */
namespace ClickStatusManager
{
  public interface IClickStatusManagerView
  {
    IClickStatusManagerViewModel ViewModel { get; set; }
  }
}
