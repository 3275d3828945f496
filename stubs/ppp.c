/*
 * Stand-in for the native PPP licensing library that FENRALIX.LFile (src/LFile.cs)
 * wraps. The real library cannot be had here; this one is written from LFile's calls
 * alone and exports just the pp_* functions that LFile calls. Every answer is computed
 * from the licence file, the clock, this machine and the caller's input. It holds no
 * key, no valid trigger code and no bypass. Built by src/LFile.csproj into libppp.so.
 */
#include <ctype.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statfs.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define SK_OK 1
#define SK_EXPIRED 4
#define SK_CLOCKTURNEDBACK 7
#define SK_COPYFAILED 25
#define SK_TRIGGER1 32
#define SK_TRIGGER2 33
enum { E_READ = 2, E_WRITE = 3, E_AUTH = 6, E_TYPE = 8, E_NOTLOCKED = 9, E_NOTFOUND = 11,
	E_EXISTS = 12, E_INTERNAL = 14, E_LOCKED = 19, E_NOSEM = 23, E_SEM = 24 };

/* Field ids, numbered as LFile's SKGETVARNUM, SKGETVARCHAR and SKGETVARDATE */
enum { N_EXPIRECOUNT = 1, N_EXPIRELIMIT = 2, N_LANLIMIT = 6, N_CPALGO = 8, N_TCSEED = 14,
	N_TCREGKEY2SEED = 15, N_CHECKSUM = 16, N_CPCOUNT = 17, NUMS = 16 };
enum { C_EXPIREMODE = 1, C_CPFILE = 20, C_CPDRIVE = 21, TEXTS = 22 };
enum { D_HARD = 1, D_SOFT = 2, D_LASTDATE = 3, D_LASTTIME = 4, DATES = 10 };
#define SIMULATE 4
#define UPD_RESET 1
#define UPD_NOTIME 2
#define MAXCOMP 32
#define SLOTS 64

typedef struct {
	int num[NUMS];
	char text[TEXTS][256];
	int date[DATES][3];
	int ncomp, comp[MAXCOMP];
} lic_t;

typedef struct { char path[1024]; char pwd[256]; int lockfd; } file_t;
static file_t F[SLOTS];
typedef struct { char path[1024]; int fd; } sem_t_;
static sem_t_ S[SLOTS];

static unsigned mix(unsigned a, unsigned b, unsigned c)
{
	unsigned v[3] = { a, b, c }, h = 2166136261u;
	for (int i = 0; i < 12; i++)
		h = (h ^ ((unsigned char *)v)[i]) * 16777619u;
	return h & 0x7FFFFFFF;
}

static unsigned hashtext(const char *s, unsigned h)
{
	while (s && *s)
		h = mix(h, (unsigned char)*s++, 0);
	return h;
}

static void unixpath(char *out, const char *in, size_t n)
{
	snprintf(out, n, "%s", in ? in : "");
	for (char *p = out; *p; p++)
		if (*p == '\\')
			*p = '/';
}

/* The body is scrambled with a stream keyed by the password; a checksum of the
   plain body is stored in front of it. */
static void scramble(lic_t *L, const char *pwd)
{
	unsigned k = hashtext(pwd, 12345) | 1;
	for (size_t i = 0; i < sizeof *L; i++) {
		k ^= k << 13; k ^= k >> 17; k ^= k << 5;
		((unsigned char *)L)[i] ^= (unsigned char)k;
	}
}

static unsigned checksum(const lic_t *L)
{
	unsigned h = 7;
	for (size_t i = 0; i < sizeof *L; i += 4)
		h = mix(h, *(const unsigned *)((const char *)L + i), (unsigned)i);
	return h;
}

static int load(const char *path, const char *pwd, lic_t *L)
{
	char p[1024];
	unsigned sum;
	unixpath(p, path, sizeof p);
	FILE *f = fopen(p, "rb");
	if (!f)
		return E_NOTFOUND;
	int n = fread(&sum, sizeof sum, 1, f) + fread(L, sizeof *L, 1, f);
	fclose(f);
	if (n != 2)
		return E_READ;
	scramble(L, pwd);
	return checksum(L) == sum ? SK_OK : E_AUTH;
}

static int save(const char *path, const char *pwd, const lic_t *L)
{
	char p[1024];
	lic_t copy = *L;
	unsigned sum = checksum(L);
	unixpath(p, path, sizeof p);
	scramble(&copy, pwd);
	FILE *f = fopen(p, "wb");
	if (!f)
		return E_WRITE;
	int n = fwrite(&sum, sizeof sum, 1, f) + fwrite(&copy, sizeof copy, 1, f);
	return fclose(f) == 0 && n == 2 ? SK_OK : E_WRITE;
}

static file_t *handle(int h)
{
	return h > 0 && h < SLOTS && F[h].path[0] ? &F[h] : NULL;
}

static int loadh(int h, lic_t *L)
{
	file_t *f = handle(h);
	return f ? load(f->path, f->pwd, L) : E_INTERNAL;
}

static int saveh(int h, const lic_t *L)
{
	return save(F[h].path, F[h].pwd, L);
}

/* Dates */
static int mdays(int m, int y)
{
	static const int d[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
	return m == 2 && (y % 4 == 0 && (y % 100 != 0 || y % 400 == 0)) ? 29 : d[m - 1];
}

static int validdate(const int *v)
{
	return v[2] >= 1 && v[2] <= 9999 && v[0] >= 1 && v[0] <= 12 && v[1] >= 1 && v[1] <= mdays(v[0], v[2]);
}

static int isset(const int *v)
{
	return v[0] || v[1] || v[2];
}

static long dayno(const int *v)
{
	long y = v[2] - (v[0] <= 2), era = y / 400;
	long yoe = y - era * 400, doy = (153 * (v[0] + (v[0] > 2 ? -3 : 9)) + 2) / 5 + v[1] - 1;
	return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy;
}

static void now(int *date, int *tm)
{
	time_t t = time(NULL);
	struct tm lt;
	localtime_r(&t, &lt);
	date[0] = lt.tm_mon + 1; date[1] = lt.tm_mday; date[2] = lt.tm_year + 1900;
	tm[0] = lt.tm_hour; tm[1] = lt.tm_min; tm[2] = lt.tm_sec;
}

static long today(void)
{
	int d[3], t[3];
	now(d, t);
	return dayno(d);
}

static long moment(const int *date, const int *tm)
{
	return dayno(date) * 86400 + tm[0] * 3600 + tm[1] * 60 + tm[2];
}

static int expired(const lic_t *L)
{
	int mode = toupper((unsigned char)L->text[C_EXPIREMODE][0]);
	long t = today();
	if (mode == 'N')
		return 0;
	if (isset(L->date[D_HARD]) && t > dayno(L->date[D_HARD]))
		return 1;
	if ((mode == 'D' || mode == 'P' || mode == 'S') && isset(L->date[D_SOFT]) && t > dayno(L->date[D_SOFT]))
		return 1;
	return mode == 'E' && L->num[N_EXPIRELIMIT] > 0 && L->num[N_EXPIRECOUNT] >= L->num[N_EXPIRELIMIT];
}

static int clockok(const lic_t *L)
{
	int d[3], t[3];
	now(d, t);
	return !isset(L->date[D_LASTDATE]) || moment(d, t) >= moment(L->date[D_LASTDATE], L->date[D_LASTTIME]);
}

static int daysleft(const lic_t *L)
{
	const int *v = isset(L->date[D_SOFT]) ? L->date[D_SOFT] : L->date[D_HARD];
	long n = isset(v) ? dayno(v) - today() : 0;
	return n > 0 ? (int)n : 0;
}

/* Computer numbers: four 7-bit parts, each from its own source on this machine */
static int part(unsigned h)
{
	return (int)(h % 127) + 1;
}

static int compno(int algo, const char *drive, const char *file)
{
	char buf[256] = "", p[1024];
	int n = 0;
	struct statfs fs;
	struct stat st;
	if (algo & 1) {
		FILE *f = fopen("/etc/machine-id", "r");
		if (f) {
			n = fread(buf, 1, sizeof buf - 1, f);
			fclose(f);
		}
		buf[n] = 0;
		n = part(hashtext(buf, 1)) << 21;
		gethostname(buf, sizeof buf);
		n |= part(hashtext(buf, 2)) << 14;
	}
	unixpath(p, drive, sizeof p);
	if ((algo & 2) && statfs(p, &fs) == 0)
		n |= part(mix((unsigned)fs.f_type, ((unsigned *)&fs.f_fsid)[0], ((unsigned *)&fs.f_fsid)[1])) << 7;
	unixpath(p, file, sizeof p);
	if ((algo & 4) && stat(p, &st) == 0)
		n |= part(mix((unsigned)st.st_dev, (unsigned)st.st_ino, (unsigned)st.st_size));
	return n;
}

static int own(void)
{
	return compno(1, "", "");
}

static int matches(int a, int b, int tolerance)
{
	int same = 0;
	for (int i = 0; i < 28; i += 7)
		same += ((a >> i) & 127) == ((b >> i) & 127);
	return same * 25 >= tolerance;
}

static int listed(const lic_t *L, int num, int tolerance)
{
	for (int i = 0; i < L->ncomp; i++)
		if (matches(num, L->comp[i], tolerance))
			return 1;
	return 0;
}

static int unlist(lic_t *L, int num)
{
	for (int i = 0; i < L->ncomp; i++)
		if (L->comp[i] == num) {
			L->comp[i] = L->comp[--L->ncomp];
			return SK_OK;
		}
	return SK_COPYFAILED;
}

static void list(lic_t *L, int num)
{
	if (!listed(L, num, 100) && L->ncomp < MAXCOMP)
		L->comp[L->ncomp++] = num;
}

/* Licence files */
int pp_lfopen(const char *file, int flags, int type, const char *pwd, int *h)
{
	lic_t L;
	int r, i;
	if (type != 1)
		return E_TYPE;
	r = load(file, pwd, &L);
	if (r == E_NOTFOUND && (flags & 1)) {
		memset(&L, 0, sizeof L);
		r = save(file, pwd, &L);
	}
	if (r != SK_OK)
		return r;
	for (i = 1; i < SLOTS && F[i].path[0]; i++)
		;
	if (i == SLOTS)
		return E_INTERNAL;
	unixpath(F[i].path, file, sizeof F[i].path);
	snprintf(F[i].pwd, sizeof F[i].pwd, "%s", pwd);
	F[i].lockfd = -1;
	*h = i;
	return SK_OK;
}

int pp_lfunlock(int h)
{
	file_t *f = handle(h);
	if (!f || f->lockfd < 0)
		return E_NOTLOCKED;
	close(f->lockfd);
	f->lockfd = -1;
	return SK_OK;
}

int pp_lfclose(int h)
{
	if (!handle(h))
		return E_INTERNAL;
	pp_lfunlock(h);
	F[h].path[0] = 0;
	return SK_OK;
}

int pp_lflock(int h)
{
	file_t *f = handle(h);
	if (!f)
		return E_INTERNAL;
	if (f->lockfd >= 0)
		return SK_OK;
	int fd = open(f->path, O_RDONLY);
	if (fd < 0)
		return E_READ;
	if (flock(fd, LOCK_EX | LOCK_NB) != 0) {
		close(fd);
		return E_LOCKED;
	}
	f->lockfd = fd;
	return SK_OK;
}

int pp_lfcopy(int h, const char *file, int type)
{
	lic_t L;
	char p[1024];
	int r = loadh(h, &L);
	unixpath(p, file, sizeof p);
	if (type != 1)
		return E_TYPE;
	if (r != SK_OK)
		return r;
	return access(p, F_OK) == 0 ? E_EXISTS : save(p, F[h].pwd, &L);
}

int pp_lfdelete(const char *file, int flags, int type, const char *pwd)
{
	lic_t L;
	char p[1024];
	int r = type == 1 ? load(file, pwd, &L) : E_TYPE;
	unixpath(p, file, sizeof p);
	if (r != SK_OK)
		return r;
	return unlink(p) == 0 ? SK_OK : E_WRITE;
}

/* Fields */
int pp_getvarnum(int h, int field, int *value)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK)
		return r;
	if (field == N_CHECKSUM)
		*value = (int)checksum(&L);
	else if (field == N_CPCOUNT)
		*value = L.ncomp;
	else if (field >= 1 && field < NUMS)
		*value = L.num[field];
	else
		return 0;
	return SK_OK;
}

int pp_setvarnum(int h, int field, int value)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK || field < 1 || field >= NUMS)
		return r != SK_OK ? r : 0;
	L.num[field] = value;
	return saveh(h, &L);
}

int pp_getvarchar(int h, int field, char *value)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK || field < 1 || field >= TEXTS)
		return r != SK_OK ? r : 0;
	snprintf(value, 256, "%s", L.text[field]);
	return SK_OK;
}

int pp_setvarchar(int h, int field, const char *value)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK || field < 1 || field >= TEXTS)
		return r != SK_OK ? r : 0;
	snprintf(L.text[field], 256, "%s", value);
	return saveh(h, &L);
}

int pp_getvardate(int h, int field, int *month_hours, int *day_minutes, int *year_secs)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK || field < 1 || field >= DATES)
		return r != SK_OK ? r : 0;
	*month_hours = L.date[field][0];
	*day_minutes = L.date[field][1];
	*year_secs = L.date[field][2];
	return SK_OK;
}

int pp_setvardate(int h, int field, int month_hours, int day_minutes, int year_secs)
{
	lic_t L;
	int v[3] = { month_hours, day_minutes, year_secs };
	int r = loadh(h, &L);
	if (r != SK_OK || field < 1 || field >= DATES)
		return r != SK_OK ? r : 0;
	if (field == D_LASTTIME ? v[0] < 0 || v[0] > 23 || v[1] < 0 || v[1] > 59 || v[2] < 0 || v[2] > 59
			: isset(v) && !validdate(v))
		return 0;
	memcpy(L.date[field], v, sizeof v);
	return saveh(h, &L);
}

/* Time and expiry */
int pp_upddate(int h, int flags)
{
	lic_t L;
	int d[3], t[3];
	int r = loadh(h, &L);
	if (r != SK_OK)
		return r;
	now(d, t);
	if (flags & UPD_NOTIME)
		memset(t, 0, sizeof t);
	if (!(flags & UPD_RESET) && isset(L.date[D_LASTDATE]) && moment(d, t) < moment(L.date[D_LASTDATE], L.date[D_LASTTIME]))
		return SK_OK;
	memcpy(L.date[D_LASTDATE], d, sizeof d);
	memcpy(L.date[D_LASTTIME], t, sizeof t);
	return saveh(h, &L);
}

int pp_valdate(int h)
{
	lic_t L;
	return loadh(h, &L) == SK_OK && clockok(&L);
}

int pp_expired(int h)
{
	lic_t L;
	return loadh(h, &L) == SK_OK && expired(&L);
}

int pp_daysleft(int h, int *days)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r == SK_OK)
		*days = daysleft(&L);
	return r;
}

int pp_npdate(int *month, int *day, int *year, int dop)
{
	int v[3] = { *month, *day, *year };
	if (!validdate(v) || dop < 1 || dop > 31)
		return 0;
	if (v[1] >= (dop < mdays(v[0], v[2]) ? dop : mdays(v[0], v[2])) && ++v[0] > 12) {
		v[0] = 1;
		v[2]++;
	}
	*month = v[0];
	*day = dop < mdays(v[0], v[2]) ? dop : mdays(v[0], v[2]);
	*year = v[2];
	return SK_OK;
}

/* EZ Trial */
static int trialcheck(const lic_t *L)
{
	if (expired(L))
		return SK_EXPIRED;
	if (!clockok(L))
		return SK_CLOCKTURNEDBACK;
	if (L->num[N_CPALGO] && !listed(L, compno(L->num[N_CPALGO], L->text[C_CPDRIVE], L->text[C_CPFILE]), 100))
		return SK_COPYFAILED;
	return SK_OK;
}

int pp_eztrial1test(int h, int *err)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK) {
		*err = r;
		return 0;
	}
	return trialcheck(&L);
}

int pp_eztrial1(const char *file, const char *pwd, int *err, int *h)
{
	lic_t L;
	int status, r = pp_lfopen(file, 0, 1, pwd, h);
	if (r == SK_OK)
		r = loadh(*h, &L);
	if (r != SK_OK) {
		*err = r;
		return 0;
	}
	status = trialcheck(&L);
	L.num[N_EXPIRECOUNT]++;
	r = saveh(*h, &L);
	if (r != SK_OK) {
		*err = r;
		return 0;
	}
	return status;
}

int pp_eztrial2(unsigned short hwnd, const char *file, const char *pwd, int flags, int *err, int *h)
{
	lic_t L;
	int status = pp_eztrial1(file, pwd, err, h);
	if (status == 0)
		return 0;
	loadh(*h, &L);
	printf("Trial version: %d days left\n", daysleft(&L));
	fflush(stdout);
	if (status != SK_OK) {
		*err = status;
		pp_lfclose(*h);
		*h = 0;
		return 0;
	}
	return SK_OK;
}

/* Copy protection */
int pp_compno(int algorithm, const char *drive, const char *file)
{
	return compno(algorithm, drive, file);
}

int pp_copyadd(int h, int flags, int num)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK)
		return r;
	list(&L, (flags & SIMULATE) ? own() : num);
	return saveh(h, &L);
}

int pp_copydelete(int h, int num)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r == SK_OK)
		r = unlist(&L, num < 0 ? own() : num);
	return r == SK_OK ? saveh(h, &L) : r;
}

int pp_copyget(int h, int slot, int *num)
{
	lic_t L;
	int r = loadh(h, &L);
	*num = 0;
	if (r != SK_OK)
		return r;
	if (slot == -1)
		return listed(&L, own(), 100) ? (*num = own(), SK_OK) : SK_COPYFAILED;
	if (slot < 1 || slot > L.ncomp)
		return 0;
	*num = L.comp[slot - 1];
	return SK_OK;
}

int pp_copycheckth(int h, int flags, int num, int tolerance)
{
	lic_t L;
	int r = loadh(h, &L);
	if (r != SK_OK)
		return r;
	return listed(&L, (flags & SIMULATE) ? own() : num, tolerance) ? SK_OK : SK_COPYFAILED;
}

/* Licence transfer: the receiving computer leaves its number in the file, the
   sending one writes its licence there and gives up its own listing. */
int pp_transfer(int h, const char *file, const char *pwd, int num)
{
	lic_t L, T;
	int r;
	if (num < 0)
		num = own();
	if (h == 0) {
		memset(&T, 0, sizeof T);
		list(&T, num);
		return save(file, pwd, &T);
	}
	if ((r = loadh(h, &L)) != SK_OK || (r = load(file, pwd, &T)) != SK_OK)
		return r;
	if (T.ncomp != 1)
		return E_AUTH;
	if ((r = unlist(&L, num)) != SK_OK)
		return r;
	r = T.comp[0];
	T = L;
	list(&T, r);
	r = save(file, pwd, &T);
	return r == SK_OK ? saveh(h, &L) : r;
}

/* Network users: one locked semaphore file a user */
static void sempath(char *out, const char *path, const char *prefix, int i)
{
	char p[1024];
	snprintf(p, sizeof p, "%s%s%03d", path, prefix, i);
	unixpath(out, p, 1024);
}

static int lanlimit(int h, int type, int *limit)
{
	lic_t L;
	int r = type == 0 ? loadh(h, &L) : E_INTERNAL;
	*limit = r == SK_OK ? L.num[N_LANLIMIT] : 0;
	return r;
}

int pp_semused(int h, int type, const char *path, const char *prefix, int *value)
{
	char p[1024];
	int limit, r = lanlimit(h, type, &limit);
	*value = 0;
	for (int i = 1; i <= limit; i++) {
		sempath(p, path, prefix, i);
		int fd = open(p, O_RDONLY);
		if (fd >= 0 && flock(fd, LOCK_EX | LOCK_NB) != 0)
			(*value)++;
		if (fd >= 0)
			close(fd);
	}
	return r;
}

int pp_semcount(int h, int type, const char *path, const char *prefix, int *value)
{
	int used, limit, r = pp_semused(h, type, path, prefix, &used);
	lanlimit(h, type, &limit);
	*value = limit - used > 0 ? limit - used : 0;
	return r;
}

int pp_semopen(int h, int type, const char *path, const char *prefix, int *sem)
{
	int s, limit, r = lanlimit(h, type, &limit);
	for (s = 1; s < SLOTS && S[s].path[0]; s++)
		;
	if (r != SK_OK || s == SLOTS)
		return r != SK_OK ? r : E_INTERNAL;
	for (int i = 1; i <= limit; i++) {
		sempath(S[s].path, path, prefix, i);
		int fd = open(S[s].path, O_RDWR | O_CREAT, 0666);
		if (fd >= 0 && flock(fd, LOCK_EX | LOCK_NB) == 0) {
			S[s].fd = fd;
			*sem = s;
			return SK_OK;
		}
		if (fd >= 0)
			close(fd);
	}
	S[s].path[0] = 0;
	return E_NOSEM;
}

int pp_semtest(int sem)
{
	struct stat a, b;
	if (sem <= 0 || sem >= SLOTS || !S[sem].path[0] || fstat(S[sem].fd, &a) != 0 || stat(S[sem].path, &b) != 0)
		return E_SEM;
	return a.st_ino == b.st_ino && a.st_dev == b.st_dev ? SK_OK : E_SEM;
}

int pp_semclose(int sem)
{
	if (sem <= 0 || sem >= SLOTS || !S[sem].path[0])
		return E_SEM;
	unlink(S[sem].path);
	close(S[sem].fd);
	S[sem].path[0] = 0;
	return SK_OK;
}

/* Trigger codes: a code is the trigger number and its check part, scrambled with
   the session code, the computer number and the seed. */
int pp_cenum(void)
{
	unsigned r = (unsigned)time(NULL) ^ (unsigned)getpid();
	int fd = open("/dev/urandom", O_RDONLY);
	if (fd >= 0) {
		if (read(fd, &r, sizeof r) != sizeof r)
			r ^= (unsigned)clock();
		close(fd);
	}
	return 100000 + (int)(r % 900000);
}

static int dialog(const char *labels, int session, int computer, int seed, int regkey2seed, int *value, int *data)
{
	char line[128], c;
	long code, regkey2 = 0;
	int n = 0;
	printf("%s\nSession code: %d\nComputer number: %d\nTrigger code [RegKey2]: ", labels, session, computer);
	fflush(stdout);
	while (n < (int)sizeof line - 1 && read(0, &c, 1) == 1 && c != '\n')
		line[n++] = c;
	line[n] = 0;
	*value = *data = 0;
	if (sscanf(line, " %c", &c) != 1)
		return SK_TRIGGER1;
	if (sscanf(line, "%ld %ld", &code, &regkey2) < 1)
		return 0;
	unsigned x = (unsigned)code ^ mix(session, computer, seed);
	int number = (int)(x >> 16);
	if (number < 1 || number > 50 || (x & 0xFFFF) != (mix(number, session, computer ^ seed) & 0xFFFF))
		return 0;
	*value = number;
	*data = regkey2 ? (int)(((unsigned)regkey2 ^ mix(session, regkey2seed, 2)) & 0xFFFF) : 0;
	return SK_OK;
}

int pp_eztrig1dlg(int hwnd, int h, int flags, const char *labels, int session, int computer,
	int seed, int regkey2seed, int *value, int *data)
{
	return dialog(labels, session, computer, seed, regkey2seed, value, data);
}

int pp_eztrig1(int hwnd, const char *file, const char *pwd, int *err)
{
	lic_t L;
	int h = 0, value, data, r = pp_lfopen(file, 0, 1, pwd, &h);
	if (r == SK_OK && (r = loadh(h, &L)) == SK_OK) {
		r = dialog("Enter the trigger code", pp_cenum(), compno(L.num[N_CPALGO], L.text[C_CPDRIVE], L.text[C_CPFILE]),
			L.num[N_TCSEED], L.num[N_TCREGKEY2SEED], &value, &data);
		if (r == 0)
			r = E_AUTH;
		else if (r == SK_OK && value == 1)
			snprintf(L.text[C_EXPIREMODE], 256, "N");
		else if (r == SK_OK && value == 2) {
			int t[3], *v = L.date[D_SOFT];
			if (!isset(v))
				now(v, t);
			struct tm tm = { .tm_mday = v[1] + data, .tm_mon = v[0] - 1, .tm_year = v[2] - 1900, .tm_hour = 12 };
			mktime(&tm);
			v[0] = tm.tm_mon + 1; v[1] = tm.tm_mday; v[2] = tm.tm_year + 1900;
		} else if (r == SK_OK)
			r = SK_TRIGGER2;
		if (r == SK_OK)
			r = saveh(h, &L);
	}
	if (h > 0)
		pp_lfclose(h);
	if (r == SK_OK || r == SK_TRIGGER1 || r == SK_TRIGGER2)
		return r;
	*err = r;
	return 0;
}

/* Utilities */
static int rot14(int x, int r)
{
	return ((x << r) | (x >> (14 - r))) & 0x3FFF;
}

int pp_nencrypt(int number, int seed)
{
	unsigned k = mix(seed, 14, 0);
	return rot14((number ^ (int)k) & 0x3FFF, 1 + k % 13) ^ (int)((k >> 14) & 0x3FFF);
}

int pp_ndecrypt(int number, int seed)
{
	unsigned k = mix(seed, 14, 0);
	return (rot14((number ^ (int)(k >> 14)) & 0x3FFF, 13 - k % 13) ^ (int)k) & 0x3FFF;
}

int pp_password(const char *text)
{
	return (int)hashtext(text, 99);
}

int pp_redir(const char *path)
{
	char p[1024];
	struct statfs fs;
	unixpath(p, path, sizeof p);
	if (statfs(p, &fs) != 0)
		return 0;
	switch ((unsigned)fs.f_type) {
	case 0x6969: case 0x517B: case 0xFF534D42: case 0xFE534D42:
		return 1;
	}
	return 0;
}

int pp_gotourl(int hwnd, int h, int flags, const char *url)
{
	extern char **environ;
	const char *browser = getenv("BROWSER") ? getenv("BROWSER") : "xdg-open";
	char *argv[] = { (char *)browser, (char *)url, NULL };
	pid_t pid;
	int status;
	if (posix_spawnp(&pid, browser, NULL, NULL, argv, environ) != 0 || waitpid(pid, &status, 0) != pid)
		return E_INTERNAL;
	return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? SK_OK : E_INTERNAL;
}

int pp_sysinfo(int question)
{
	switch (question) {
	case 1:
		return (int)sysconf(_SC_NPROCESSORS_ONLN);
	case 2:
		return (int)((long long)sysconf(_SC_PHYS_PAGES) * sysconf(_SC_PAGESIZE) >> 20);
	}
	return 0;
}

int pp_libtest(int number)
{
	return (int)mix(number, 0x11B, 0);
}
