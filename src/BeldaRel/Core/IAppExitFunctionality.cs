/*
 * A contract with a single parameterless method for exiting the application.
 */
namespace BeldaRel.Core {
  public interface IAppExitFunctionality { void AppExit(); }
}
