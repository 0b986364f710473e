/*
 * Work states with three distinct values; the extra names are aliases of those values.
 */
namespace Common.Workers {
    public enum WorkStatus {
        IDLE,
        EXTERNAL_IO,
        INTERNAL_OPERATION,
        Idle = IDLE, Standby = IDLE, Ready = IDLE, Waiting = IDLE, Foreground = EXTERNAL_IO, Busy = INTERNAL_OPERATION
    }
}
