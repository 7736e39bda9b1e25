/* Stand-in for coredll.dll, Windows CE's system library: only CreateProcess and TerminateProcess,
 * with the parameters that SysHelp.cs declares, doing the real work with posix_spawn and kill.
 * The build makes it libcoredll.so beside the exe, where Mono finds it for DllImport("coredll.dll").
 * An image name with no folder (PegHelp.Exe) is looked for in this library's own folder, as
 * Windows CE looks for it in \Windows; the build puts the stand-in viewer there. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>

extern char **environ;

/* PROCESS_INFORMATION, as SysHelp's ProcInfo lays it out: the process and thread handles, then
 * their ids. A process id serves as each of them. */
typedef struct
{
    int hProcess;
    int hThread;
    int dwProcessId;
    int dwThreadId;
} ProcInfo;

/* The image's path: as given when it names a folder, else in this library's folder. */
static void ImagePath(const char *ImageName, char *Path, size_t Size)
{
    Dl_info Info;
    const char *Slash;
    if (strchr(ImageName, '/') == NULL && dladdr((void *)ImagePath, &Info) != 0
        && (Slash = strrchr(Info.dli_fname, '/')) != NULL)
    {
        snprintf(Path, Size, "%.*s/%s", (int)(Slash - Info.dli_fname), Info.dli_fname, ImageName);
    }
    else
    {
        snprintf(Path, Size, "%s", ImageName);
    }
}

/* Starts the image with the command line as its one argument. The attributes, handle
 * inheritance, creation flags, environment and start-up info are not used: SysHelp passes 0,
 * false and null for them, and null for the folder, so the process starts in the current folder.
 * Returns nonzero (TRUE) when the process started, and fills the process record. */
int CreateProcess(const char *pszImageName, const char *pszCmdLine, int psaProcessAttributes,
                  int psaThreadAttributes, int fInheritHandles, int fwdCreationFlags,
                  int pvEnvironment, const char *pszCurrentDirectory, void *psiSI, ProcInfo *pPI)
{
    char Path[PATH_MAX];
    char *Argv[3];
    posix_spawnattr_t Attr;
    sigset_t Signals;
    pid_t Pid;
    int Error;

    ImagePath(pszImageName, Path, sizeof(Path));
    Argv[0] = Path;
    Argv[1] = (pszCmdLine != NULL && pszCmdLine[0] != '\0') ? (char *)pszCmdLine : NULL;
    Argv[2] = NULL;
    /* The new process starts with no signal blocked and each signal's default action, whatever
     * the runtime's threads have set. */
    posix_spawnattr_init(&Attr);
    sigemptyset(&Signals);
    posix_spawnattr_setsigmask(&Attr, &Signals);
    sigfillset(&Signals);
    posix_spawnattr_setsigdefault(&Attr, &Signals);
    posix_spawnattr_setflags(&Attr, POSIX_SPAWN_SETSIGMASK | POSIX_SPAWN_SETSIGDEF);
    Error = posix_spawn(&Pid, Path, NULL, &Attr, Argv, environ);
    posix_spawnattr_destroy(&Attr);
    if (Error != 0)
    {
        return 0;
    }
    pPI->hProcess = Pid;
    pPI->hThread = Pid;
    pPI->dwProcessId = Pid;
    pPI->dwThreadId = Pid;
    return 1;
}

/* Ends the process and reaps it, so it leaves no zombie. The exit code cannot be given to a
 * killed process; it is not used. Returns nonzero (TRUE) when the process was ended. */
int TerminateProcess(int hProcess, unsigned int uExitCode)
{
    if (kill(hProcess, SIGKILL) != 0)
    {
        return 0;
    }
    waitpid(hProcess, NULL, 0);
    return 1;
}
