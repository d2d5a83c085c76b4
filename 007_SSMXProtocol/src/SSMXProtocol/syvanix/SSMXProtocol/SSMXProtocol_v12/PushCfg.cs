namespace SSMXProtocol
{
    public enum PushCfg
    {
        both_off,
        uart_0,
        uart_1,
        both_on,
        undefined
    }
}
