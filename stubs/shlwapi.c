/* Stand-in for Windows shlwapi StrCmpLogicalW, for Mono on Linux: natural order, where runs of
   digits compare by their numeric value and letters compare without regard to case. The
   strings arrive as UTF-16. */
#define _GNU_SOURCE
#include <locale.h>
#include <stdint.h>
#include <wctype.h>

static int is_digit(uint16_t c) { return c >= '0' && c <= '9'; }

/* The default C locale folds ASCII only; C.UTF-8 folds every letter. */
static locale_t utf8;
__attribute__((constructor)) static void make_locale(void) { utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0); }

static uint16_t lower(uint16_t c) { return (uint16_t)towlower_l(c, utf8); }

int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
    if (!a || !b)
        return a ? 1 : (b ? -1 : 0);
    while (*a && *b) {
        if (is_digit(*a) && is_digit(*b)) {
            const uint16_t *ea, *eb;
            while (*a == '0') a++;
            while (*b == '0') b++;
            for (ea = a; is_digit(*ea); ea++) ;
            for (eb = b; is_digit(*eb); eb++) ;
            if (ea - a != eb - b)
                return (ea - a) < (eb - b) ? -1 : 1;
            for (; a < ea; a++, b++)
                if (*a != *b)
                    return *a < *b ? -1 : 1;
            continue;
        }
        if (lower(*a) != lower(*b))
            return lower(*a) < lower(*b) ? -1 : 1;
        a++;
        b++;
    }
    return *a ? 1 : (*b ? -1 : 0);
}
