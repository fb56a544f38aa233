/* Stand-in für Windows' user32.dll auf Linux (gebaut als libuser32.so, Mono lädt sie für "user32.dll").
 * Nur was FahrpultEntryPoints und der Zusi-3-Stand-in aufrufen: ein WH_GETMESSAGE-Hook und eine
 * Nachrichtenschlange je Thread. Kein Windows: keine Fenster, keine Geräte, keine Filter in PeekMessageA. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define WH_GETMESSAGE 3
#define HC_ACTION 0
#define PM_REMOVE 1
#define MAX_HOOKS 16

typedef intptr_t (*HOOKPROC)(int nCode, uintptr_t wParam, intptr_t lParam);

/* MSG, wie Windows es für den Prozess auslegt (32 oder 64 Bit) */
typedef struct
{
    void *hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    struct { int32_t x, y; } pt;
} MSG;

typedef struct Nachricht
{
    uint32_t threadId;
    MSG msg;
    struct Nachricht *next;
} Nachricht;

static struct { HOOKPROC proc; uint32_t threadId; } hooks[MAX_HOOKS];
static Nachricht *schlange = NULL;
static pthread_mutex_t sperre = PTHREAD_MUTEX_INITIALIZER;

static uint32_t AktuellerThread(void)
{
    return (uint32_t)syscall(SYS_gettid);
}

void *SetWindowsHookExA(int idHook, HOOKPROC lpfn, void *hMod, uint32_t dwThreadId)
{
    (void)hMod;
    if (idHook != WH_GETMESSAGE || lpfn == NULL)
        return NULL;
    pthread_mutex_lock(&sperre);
    for (intptr_t i = 0; i < MAX_HOOKS; i++)
    {
        if (hooks[i].proc == NULL)
        {
            hooks[i].proc = lpfn;
            hooks[i].threadId = dwThreadId;
            pthread_mutex_unlock(&sperre);
            return (void *)(i + 1);
        }
    }
    pthread_mutex_unlock(&sperre);
    return NULL;
}

int UnhookWindowsHookEx(void *hhk)
{
    intptr_t i = (intptr_t)hhk - 1;
    int gefunden = 0;
    pthread_mutex_lock(&sperre);
    if (i >= 0 && i < MAX_HOOKS && hooks[i].proc != NULL)
    {
        hooks[i].proc = NULL;
        gefunden = 1;
    }
    pthread_mutex_unlock(&sperre);
    return gefunden;
}

intptr_t CallNextHookEx(void *hhk, int nCode, uintptr_t wParam, intptr_t lParam)
{
    (void)hhk; (void)nCode; (void)wParam; (void)lParam;
    return 0;
}

int PostThreadMessageA(uint32_t idThread, uint32_t Msg, uintptr_t wParam, intptr_t lParam)
{
    struct timespec jetzt;
    Nachricht *n = calloc(1, sizeof(Nachricht));
    if (n == NULL)
        return 0;
    clock_gettime(CLOCK_MONOTONIC, &jetzt);
    n->threadId = idThread;
    n->msg.message = Msg;
    n->msg.wParam = wParam;
    n->msg.lParam = lParam;
    n->msg.time = (uint32_t)(jetzt.tv_sec * 1000 + jetzt.tv_nsec / 1000000);
    pthread_mutex_lock(&sperre);
    Nachricht **ende = &schlange;
    while (*ende != NULL)
        ende = &(*ende)->next;
    *ende = n;
    pthread_mutex_unlock(&sperre);
    return 1;
}

/* Nimmt die nächste Nachricht des aufrufenden Threads; mit PM_REMOVE bekommt sie vorher der Hook. */
int PeekMessageA(MSG *lpMsg, void *hWnd, uint32_t wMsgFilterMin, uint32_t wMsgFilterMax, uint32_t wRemoveMsg)
{
    (void)hWnd; (void)wMsgFilterMin; (void)wMsgFilterMax;
    uint32_t thread = AktuellerThread();
    HOOKPROC aufruf[MAX_HOOKS];
    int anzahl = 0;

    pthread_mutex_lock(&sperre);
    Nachricht **n = &schlange;
    while (*n != NULL && (*n)->threadId != thread)
        n = &(*n)->next;
    if (*n == NULL)
    {
        pthread_mutex_unlock(&sperre);
        return 0;
    }
    Nachricht *gefunden = *n;
    *lpMsg = gefunden->msg;
    if (wRemoveMsg & PM_REMOVE)
    {
        *n = gefunden->next;
        free(gefunden);
        for (int i = 0; i < MAX_HOOKS; i++)
            if (hooks[i].proc != NULL && (hooks[i].threadId == thread || hooks[i].threadId == 0))
                aufruf[anzahl++] = hooks[i].proc;
    }
    pthread_mutex_unlock(&sperre);

    for (int i = 0; i < anzahl; i++)
        aufruf[i](HC_ACTION, PM_REMOVE, (intptr_t)lpMsg);
    return 1;
}
