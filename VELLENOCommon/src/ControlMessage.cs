/*
 * Declares a callback type that takes a raw byte message and returns a string.
 */
namespace VELLENOCommon
{
	public delegate string ControlMessage(byte[] btMessage);
}
