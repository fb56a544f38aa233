/* Stand-in für Windows' kernel32.dll auf Linux (gebaut als libkernel32.so, Mono lädt sie für "kernel32.dll").
 * Nur GetCurrentThreadId: die Thread-Kennung des Systems, dieselbe, die libuser32.so für ihre Schlangen nimmt. */
#include <stdint.h>
#include <sys/syscall.h>
#include <unistd.h>

uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}
