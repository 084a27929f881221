namespace Honeywell.SPMFlex.MainApp.Modbus
{
    // The holding registers behind a ModbusServer. The address is the zero-based
    // address of the Modbus request; a value is the register's two bytes, high byte first.
    public interface IModbusEngine
    {
        // null when there is no such register.
        byte[] GetHoldingRegisterValue(int address);

        // false when the register or the value is refused.
        bool SetHoldingRegisterValue(int address, byte[] value);
    }
}
