/* Stand-in for the vendor's native patcher library patcher_lib.dll, which can't be had. It exports the
 * functions that 004_SolidPatcher/src/Patcher.cs imports, with the struct layouts and callback shapes as
 * Patcher.cs marshals them on x86-64 Linux (callbacks are plain C function pointers, structs by value).
 * It keeps the options and packages it is given. For a package whose URL names a local folder (a path,
 * or file://path), ProcessEvents compares that folder with the package's output path and, for each file
 * that is missing or differs, "downloads" it to <output>/<file>.download, then copies it into place and
 * deletes the download as the PreProcess answers say, reporting every step through the callbacks.
 * Callbacks run inside ProcessEvents and return only when the host is done, so the wait answers need
 * nothing more. A package's version counts its updates. It never asks for a restart.
 * Build: build.sh <output folder> (writes the ELF shared object as patcher_lib.dll, the name Mono probes). */
#define _XOPEN_SOURCE 700
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
enum { Idle = 1, Prepare, Download, PreProcess = 5, PostProcess = 9, TaskComplete = 11, Failed = 13 };
enum { ErrCopy, ErrRetrievePackage };

typedef struct { uint32_t CacheSize; int32_t RandomPortMin, RandomPortMax; BOOL RateLimitEnabled; int64_t UploadRate, DownloadRate; BOOL ConfigureFirewall; } PatcherOptions;
typedef struct { BOOL BitBaseActive, WebBaseActive; char RestartCommandLine[1024]; } PatcherPackageOptions;
typedef struct { char Name[320]; uint64_t Size, BytesLeft; BOOL Complete; } PatcherFileInfo;
typedef struct { char Filename[320]; uint64_t Size; } PatcherFileDownloadCompleteParam;
typedef struct { char DownloadPath[320], ProcessPath[320]; } PatcherProcessParam;
typedef struct {
	int32_t PatcherState; uint16_t CurrentName[80]; int32_t CurrentVersion; uint16_t TargetName[80]; int32_t TargetVersion, PackageType, Active;
	uint64_t TotalBytes, DownloadBytesLeft, ScanBytesLeft, CopyBytesTotal, CopyBytesLeft; double MaxIncoming, AverageIncoming, CurrentIncoming; uint64_t BytesRead, BytesSent;
} PatcherStatus;
typedef struct { int32_t PackageType, NewState, OldState; PatcherStatus Status; } PatcherStateChangeParam;
typedef struct { int32_t PackageType; uint16_t CurrentName[80]; int32_t CurrentVersion; uint16_t AvailableName[80]; int32_t AvailableVersion; } PatcherUpdateAvailableParam;

typedef void (*StateChangeCb)(const char *, int, PatcherStateChangeParam);
typedef void (*StatusCb)(const char *, int, PatcherStatus);
typedef void (*UpdateAvailableCb)(const char *, int, PatcherUpdateAvailableParam);
typedef void (*FileDownloadCompleteCb)(const char *, int, PatcherFileDownloadCompleteParam);
typedef void (*AllowRestartCb)(const char *, int, BOOL *);
typedef void (*PerformRestartCb)(int);
typedef void (*PreProcessCb)(const char *, int, BOOL *, BOOL *, BOOL *, PatcherProcessParam);
typedef void (*PostProcessCb)(const char *, int, BOOL *, PatcherProcessParam);
typedef void (*LogCb)(int, const char *, const char *);
typedef void (*ErrorCb)(int, int, const char *, const char *);

typedef struct Package {
	char *name, *url, *output; PatcherPackageOptions options; int active, pending, finished, previous, version;
	PatcherStatus status; PatcherFileInfo *files; int count; struct Package *next;
} Package;

static PatcherOptions options;
static Package *packages;
static int userHandle;
static StateChangeCb stateChangeCb; static StatusCb statusCb; static UpdateAvailableCb updateAvailableCb;
static FileDownloadCompleteCb fileDownloadCompleteCb; static AllowRestartCb allowRestartCb; static PerformRestartCb performRestartCb;
static PreProcessCb preProcessCb; static PostProcessCb postProcessCb; static LogCb logCb; static ErrorCb errorCb;

static Package *find(const char *name)
{
	Package *p = packages;
	while (p && strcmp(p->name, name)) p = p->next;
	return p;
}

static const char *now(void)
{
	static char text[32];
	time_t t = time(NULL);
	strftime(text, sizeof text, "%Y-%m-%d %H:%M:%S", localtime(&t));
	return text;
}

static void wide(uint16_t *to, const char *from)
{
	for (int i = 0; i < 79 && from[i]; i++) to[i] = (unsigned char)from[i];
}

static void logf_(const char *format, const char *a, const char *b)
{
	char text[1024];
	snprintf(text, sizeof text, format, a, b);
	if (logCb) logCb(userHandle, now(), text);
}

static void error(int type, const char *format, const char *a)
{
	char text[1024];
	snprintf(text, sizeof text, format, a);
	if (errorCb) errorCb(userHandle, type, now(), text);
}

static void set_state(Package *p, int state)
{
	PatcherStateChangeParam change = { 0, state, p->status.PatcherState, p->status };
	change.Status.PatcherState = p->status.PatcherState = state;
	if (stateChangeCb) stateChangeCb(p->name, userHandle, change);
	if (statusCb) statusCb(p->name, userHandle, p->status);
}

static int same_file(const char *a, const char *b)
{
	FILE *fa = fopen(a, "rb"), *fb = fopen(b, "rb");
	int same = fa && fb, ca, cb;
	while (same && (ca = getc(fa)) == (cb = getc(fb)) && ca != EOF);
	same = same && ca == cb;
	if (fa) fclose(fa);
	if (fb) fclose(fb);
	return same;
}

static int copy_file(const char *from, const char *to)
{
	char dir[4096], buffer[65536];
	size_t n;
	snprintf(dir, sizeof dir, "%s", to);
	for (char *s = strchr(dir + 1, '/'); s; s = strchr(s + 1, '/')) { *s = 0; mkdir(dir, 0777); *s = '/'; }
	FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
	int ok = out != NULL;
	while (ok && (n = fread(buffer, 1, sizeof buffer, in)) > 0) ok = fwrite(buffer, 1, n, out) == n;
	if (in) fclose(in);
	if (out && fclose(out)) ok = 0;
	return ok;
}

static Package *scanned;
static size_t rootLength;

static int scan(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	if (flag != FTW_F) return 0;
	Package *p = scanned;
	char target[4096];
	snprintf(target, sizeof target, "%s/%s", p->output, path + rootLength);
	p->files = realloc(p->files, (p->count + 1) * sizeof *p->files);
	PatcherFileInfo *f = memset(&p->files[p->count++], 0, sizeof *p->files);
	snprintf(f->Name, sizeof f->Name, "%s", path + rootLength);
	f->Size = st->st_size;
	f->Complete = same_file(path, target);
	f->BytesLeft = f->Complete ? 0 : f->Size;
	p->status.TotalBytes += f->BytesLeft;
	if (!f->Complete) p->status.TargetVersion = p->version + 1;
	return 0;
}

static PatcherProcessParam paths(Package *p, PatcherFileInfo *f)
{
	PatcherProcessParam param;
	snprintf(param.DownloadPath, sizeof param.DownloadPath, "%s/%s.download", p->output, f->Name);
	snprintf(param.ProcessPath, sizeof param.ProcessPath, "%s/%s", p->output, f->Name);
	return param;
}

/* Brings one package's output folder up to its source folder; returns 0 if it failed. */
static int update(Package *p)
{
	const char *source = strncmp(p->url, "file://", 7) ? p->url : p->url + 7;
	char from[4096];
	struct stat st;
	memset(&p->status, 0, sizeof p->status);
	p->status.PatcherState = Idle;
	p->status.Active = p->active;
	wide(p->status.CurrentName, p->name);
	wide(p->status.TargetName, p->name);
	p->status.CurrentVersion = p->status.TargetVersion = p->previous = p->version;
	if (stat(source, &st) || !S_ISDIR(st.st_mode)) {
		error(ErrRetrievePackage, "package source folder %s not found", source);
		set_state(p, Failed);
		return 0;
	}
	set_state(p, Prepare);
	free(p->files);
	p->files = NULL;
	p->count = 0;
	scanned = p;
	rootLength = strlen(source) + (source[strlen(source) - 1] != '/');
	nftw(source, scan, 16, FTW_PHYS);
	p->status.DownloadBytesLeft = p->status.CopyBytesTotal = p->status.CopyBytesLeft = p->status.TotalBytes;
	set_state(p, Download);
	for (int i = 0; i < p->count; i++) {
		PatcherFileInfo *f = &p->files[i];
		if (f->Complete) continue;
		PatcherProcessParam param = paths(p, f);
		snprintf(from, sizeof from, "%s/%s", source, f->Name);
		if (!copy_file(from, param.DownloadPath)) {
			error(ErrCopy, "cannot download %s", from);
			set_state(p, Failed);
			return 0;
		}
		f->BytesLeft = 0;
		p->status.DownloadBytesLeft -= f->Size;
		p->status.BytesRead += f->Size;
		PatcherFileDownloadCompleteParam done = { "", f->Size };
		snprintf(done.Filename, sizeof done.Filename, "%s", f->Name);
		if (fileDownloadCompleteCb) fileDownloadCompleteCb(p->name, userHandle, done);
		logf_("downloaded %s to %s", f->Name, param.DownloadPath);
	}
	set_state(p, PreProcess);
	for (int i = 0; i < p->count; i++) {
		PatcherFileInfo *f = &p->files[i];
		if (f->Complete) continue;
		PatcherProcessParam param = paths(p, f);
		BOOL wait = 0, copy = 1, del = 1;
		if (preProcessCb) preProcessCb(p->name, userHandle, &wait, &copy, &del, param);
		if (copy && !copy_file(param.DownloadPath, param.ProcessPath)) {
			error(ErrCopy, "cannot copy to %s", param.ProcessPath);
			set_state(p, Failed);
			return 0;
		}
		if (copy) logf_("copied %s to %s", f->Name, param.ProcessPath);
		if (del) unlink(param.DownloadPath);
		p->status.CopyBytesLeft -= f->Size;
	}
	set_state(p, PostProcess);
	for (int i = 0; i < p->count; i++) {
		PatcherFileInfo *f = &p->files[i];
		if (f->Complete) continue;
		BOOL wait = 0;
		if (postProcessCb) postProcessCb(p->name, userHandle, &wait, paths(p, f));
		f->Complete = 1;
	}
	p->version = p->status.CurrentVersion = p->status.TargetVersion;
	set_state(p, TaskComplete);
	return 1;
}

BOOL PatcherLib_GetDefaultPatcherOptions(PatcherOptions *o) { memset(o, 0, sizeof *o); return 1; }
BOOL PatcherLib_GetPatcherOptions(PatcherOptions *o) { *o = options; return 1; }
BOOL PatcherLib_SetPatcherOptions(const PatcherOptions *o) { options = *o; return 1; }

BOOL PatcherLib_Init(const char *compactName, const char *friendlyName, const char *registryPath, const char *settingsUrl, const PatcherOptions *o)
{
	options = *o;
	return 1;
}

BOOL PatcherLib_GetDefaultPackageOptions(PatcherPackageOptions *o)
{
	memset(o, 0, sizeof *o);
	o->WebBaseActive = 1;
	return 1;
}

BOOL PatcherLib_AddPackage(const char *name, const char *url, const char *output, const PatcherPackageOptions *o)
{
	if (find(name)) return 0;
	Package *p = calloc(1, sizeof *p);
	p->name = strdup(name);
	p->url = strdup(url);
	p->output = strdup(output);
	p->options = *o;
	p->active = p->pending = 1;
	Package **at = &packages;
	while (*at) at = &(*at)->next;
	*at = p;
	return 1;
}

BOOL PatcherLib_RemovePackage(const char *name)
{
	for (Package **at = &packages; *at; at = &(*at)->next) {
		Package *p = *at;
		if (strcmp(p->name, name)) continue;
		*at = p->next;
		free(p->name); free(p->url); free(p->output); free(p->files); free(p);
		return 1;
	}
	return 0;
}

BOOL PatcherLib_GetPackageOptions(const char *name, PatcherPackageOptions *o) { Package *p = find(name); if (p) *o = p->options; return p != NULL; }
BOOL PatcherLib_SetPackageOptions(const char *name, const PatcherPackageOptions *o) { Package *p = find(name); if (p) p->options = *o; return p != NULL; }
BOOL PatcherLib_GetActive(const char *name, int *active) { Package *p = find(name); if (p) *active = p->active; return p != NULL; }
BOOL PatcherLib_SetActive(const char *name, int active) { Package *p = find(name); if (p) p->active = active; return p != NULL; }
BOOL PatcherLib_GetPackageTotalFiles(const char *name, int *total) { Package *p = find(name); if (p) *total = p->count; return p != NULL; }

BOOL PatcherLib_GetPackageFileInfoByIndex(const char *name, int index, PatcherFileInfo *info)
{
	Package *p = find(name);
	if (!p || index < 0 || index >= p->count) return 0;
	*info = p->files[index];
	return 1;
}

BOOL PatcherLib_GetPackageFileInfoByName(const char *name, const char *fileName, PatcherFileInfo *info)
{
	Package *p = find(name);
	for (int i = 0; p && i < p->count; i++)
		if (!strcmp(p->files[i].Name, fileName)) { *info = p->files[i]; return 1; }
	return 0;
}

BOOL PatcherLib_GetUserHandle(int *handle) { *handle = userHandle; return 1; }
BOOL PatcherLib_SetUserHandle(int handle) { userHandle = handle; return 1; }

BOOL PatcherLib_SetStateChangeCallback(StateChangeCb cb) { stateChangeCb = cb; return 1; }
BOOL PatcherLib_SetStatusCallback(StatusCb cb) { statusCb = cb; return 1; }
BOOL PatcherLib_SetUpdateAvailableCallback(UpdateAvailableCb cb) { updateAvailableCb = cb; return 1; }
BOOL PatcherLib_SetFileDownloadCompleteCallback(FileDownloadCompleteCb cb) { fileDownloadCompleteCb = cb; return 1; }
BOOL PatcherLib_SetAllowRestartCallback(AllowRestartCb cb) { allowRestartCb = cb; return 1; }
BOOL PatcherLib_SetPerformRestartCallback(PerformRestartCb cb) { performRestartCb = cb; return 1; }
BOOL PatcherLib_SetPreProcessCallback(PreProcessCb cb) { preProcessCb = cb; return 1; }
BOOL PatcherLib_SetPostProcessCallback(PostProcessCb cb) { postProcessCb = cb; return 1; }
BOOL PatcherLib_SetLogCallback(LogCb cb) { logCb = cb; return 1; }
BOOL PatcherLib_SetErrorCallback(ErrorCb cb) { errorCb = cb; return 1; }

/* Updates every active package added since the last call, then reports UpdateAvailable for each one that
 * finished, once all are done. */
void PatcherLib_ProcessEvents(void)
{
	for (Package *p = packages; p; p = p->next)
		if (p->active && p->pending) {
			p->pending = 0;
			p->finished = update(p);
		}
	for (Package *p = packages; p; p = p->next)
		if (p->finished) {
			PatcherUpdateAvailableParam u = { 0, { 0 }, p->previous, { 0 }, p->version };
			wide(u.CurrentName, p->name);
			wide(u.AvailableName, p->name);
			p->finished = 0;
			if (updateAvailableCb) updateAvailableCb(p->name, userHandle, u);
		}
}

/* Forgets the options, the packages and the callbacks; nothing is called back after this returns. */
BOOL PatcherLib_Remove(void)
{
	while (packages) PatcherLib_RemovePackage(packages->name);
	memset(&options, 0, sizeof options);
	stateChangeCb = NULL; statusCb = NULL; updateAvailableCb = NULL; fileDownloadCompleteCb = NULL; allowRestartCb = NULL;
	performRestartCb = NULL; preProcessCb = NULL; postProcessCb = NULL; logCb = NULL; errorCb = NULL;
	userHandle = 0;
	return 1;
}
