/* Stand-in for Windows' shell32.dll under Mono: ShellExecuteA opens a folder or file with the
 * desktop's opener (xdg-open). */
#include <unistd.h>
#include <sys/wait.h>

int ShellExecuteA(void *hwnd, const char *op, const char *file, const char *params, const char *dir, int show)
{
    pid_t pid;
    (void)hwnd; (void)op; (void)params; (void)show;
    if (!file || !*file) return 2;                        /* ERROR_FILE_NOT_FOUND */
    if (access(file, F_OK)) return 2;
    if ((pid = fork()) < 0) return 0;                     /* out of resources */
    if (pid == 0) {                                       /* the grandchild runs the opener; nothing waits on it */
        if (fork() == 0) {
            if (dir && *dir && chdir(dir)) _exit(127);
            execlp("xdg-open", "xdg-open", file, (char *)0);
            _exit(127);
        }
        _exit(0);
    }
    waitpid(pid, 0, 0);
    return 33;                                            /* > 32: success */
}
