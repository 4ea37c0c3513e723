/*
 * Handler type for proxy server name validation, taking a sender and a
 * ProxyServerNameValidatedArgs.
 */
namespace QUALAREN
{
	public delegate void ProxyServerNameValidatedEventHandler(object sender, ProxyServerNameValidatedArgs args);
}
