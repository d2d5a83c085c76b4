/*
 * Push output port choices; later names alias the first four values.
 */
namespace SSMXProtocol
{
    public enum PushCfg
    {
        both_off,
        uart_0,
        uart_1,
        both_on,
        undefined,
        OFF = both_off,
        Port1 = uart_0,
        Port2 = uart_1,
        Both = both_on
    }
}
