/* Stand-in for the Hulu Desktop player, which can't be had here: a process named HuluDesktop
   that stays up until it is closed (SIGTERM) or a minute has passed. It is its own starter:
   under Mono, WaitForExit returns at once for a process that the add-in did not start, so a
   forked player would not be waited for. */
#include <unistd.h>

int main(void)
{
    sleep(60);
    return 0;
}
