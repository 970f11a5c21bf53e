/* Stand-in for Kernel32's Ctrl+C handling. */
#include <pthread.h>
#include <semaphore.h>
#include <signal.h>
#include <unistd.h>

static int (*handler)(int);
static sem_t interrupted;

static void on_sigint(int signo)
{
    sem_post(&interrupted);
}

static void *dispatch(void *unused)
{
    while (sem_wait(&interrupted) || handler(0))
    {
    }
    _exit(130);
}

int SetConsoleCtrlHandler(int (*routine)(int), int add)
{
    pthread_t thread;
    handler = routine;
    sem_init(&interrupted, 0, 0);
    pthread_create(&thread, 0, dispatch, 0);
    signal(SIGINT, on_sigint);
    return 1;
}
