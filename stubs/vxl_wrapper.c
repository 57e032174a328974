/* Stand-in for the vxl_wrapper libraries (vxl_wrapper_Win32_Release.dll, vxl_wrapper_x64_Release.dll
   and vxl_wrapper.dll), for Mono on Linux. The work is handed on to LAPACK through LAPACKE. All
   matrices are row-major; eigenvector i is returned as row i. Inverses and solves go through the
   SVD-based least squares, so a singular matrix gets its pseudo-inverse. */
#include <complex.h>
#include <float.h>
#include <stdlib.h>
#include <string.h>
#include <lapacke.h>

static double *copy_of(const double *m, int count)
{
    double *c = malloc(sizeof(double) * (size_t)count);
    memcpy(c, m, sizeof(double) * (size_t)count);
    return c;
}

/* Singular values below this share of the largest count as zero, as in a least-squares solver. */
static double rcond(int nRows, int nCols) { return (nRows > nCols ? nRows : nCols) * DBL_EPSILON; }

/* Overwrites the nRows x nRhs b (it holds max(nRows, nCols) rows) with the minimum-norm
   least-squares solution of a*x = b, through the SVD, so a singular or rank-deficient a has an
   answer too. a is overwritten. */
static void least_squares(int nRows, int nCols, int nRhs, double *a, double *b)
{
    double *s = malloc(sizeof(double) * (size_t)(nRows < nCols ? nRows : nCols));
    lapack_int rank;
    LAPACKE_dgelss(LAPACK_ROW_MAJOR, nRows, nCols, nRhs, a, nCols, b, nRhs, s, rcond(nRows, nCols), &rank);
    free(s);
}

/* Overwrites matrix with its inverse, or with its pseudo-inverse when it is singular. */
static void matrix_invert(int n, double *matrix)
{
    double *a = copy_of(matrix, n * n);
    for (int i = 0; i < n * n; i++)
        matrix[i] = i % (n + 1) == 0;
    least_squares(n, n, n, a, matrix);
    free(a);
}

/* x = solution of a*x = b; a is nRows x nCols, b has nRows and x nCols elements. The solution
   is the minimum-norm least-squares one, for square, tall and wide systems alike. */
static void solve_linear_system(int nRows, int nCols, const double *a, const double *b, double *x)
{
    int nB = nRows > nCols ? nRows : nCols;
    double *ac = copy_of(a, nRows * nCols);
    double *bc = calloc((size_t)nB, sizeof(double));
    memcpy(bc, b, sizeof(double) * (size_t)nRows);
    least_squares(nRows, nCols, 1, ac, bc);
    memcpy(x, bc, sizeof(double) * (size_t)nCols);
    free(ac);
    free(bc);
}

/* Eigenvalues in ascending order, eigenvector i as row i; matrix is left unchanged. */
static void symmetric_eigensystem(int n, const double *matrix, double *vectors, double *values)
{
    double *a = copy_of(matrix, n * n);
    LAPACKE_dsyev(LAPACK_ROW_MAJOR, 'V', 'U', n, a, n, values);
    for (int i = 0; i < n; i++)
        for (int j = 0; j < n; j++)
            vectors[i * n + j] = a[j * n + i];
    free(a);
}

/* A complex pair (i, i+1) shares one stored pair of columns: v_i = re + i*im and v_i+1 its
   conjugate. */
static void real_eigensystem(int n, const double *matrix, double *vectorsRe, double *vectorsIm,
                             double *valuesRe, double *valuesIm)
{
    double *a = copy_of(matrix, n * n);
    double *vr = malloc(sizeof(double) * (size_t)(n * n));
    LAPACKE_dgeev(LAPACK_ROW_MAJOR, 'N', 'V', n, a, n, valuesRe, valuesIm, NULL, n, vr, n);
    for (int i = 0; i < n; i++) {
        for (int j = 0; j < n; j++) {
            if (valuesIm[i] == 0) {
                vectorsRe[i * n + j] = vr[j * n + i];
                vectorsIm[i * n + j] = 0;
            } else if (valuesIm[i] > 0) {
                vectorsRe[i * n + j] = vr[j * n + i];
                vectorsIm[i * n + j] = vr[j * n + i + 1];
            } else {
                vectorsRe[i * n + j] = vr[j * n + i - 1];
                vectorsIm[i * n + j] = -vr[j * n + i];
            }
        }
    }
    free(a);
    free(vr);
}

void vxlw_matrix_invert_x86(int n, double *m) { matrix_invert(n, m); }
void vxlw_matrix_invert_x64(int n, double *m) { matrix_invert(n, m); }

void vxlw_solve_linear_system_x86(int r, int c, double *a, double *b, double *x) { solve_linear_system(r, c, a, b, x); }
void vxlw_solve_linear_system_x64(int r, int c, double *a, double *b, double *x) { solve_linear_system(r, c, a, b, x); }

void vxlw_symmetric_eigensystem_x86(int n, double *m, double *v, double *e) { symmetric_eigensystem(n, m, v, e); }
void vxlw_symmetric_eigensystem_x64(int n, double *m, double *v, double *e) { symmetric_eigensystem(n, m, v, e); }

void vxlw_real_eigensystem_x86(int n, double *m, double *vr, double *vi, double *er, double *ei) { real_eigensystem(n, m, vr, vi, er, ei); }
void vxlw_real_eigensystem_x64(int n, double *m, double *vr, double *vi, double *er, double *ei) { real_eigensystem(n, m, vr, vi, er, ei); }

/* Overwrites re and im with the real and imaginary parts of the inverse, or of the
   pseudo-inverse when the matrix is singular. */
void vxlw_matrix_invert_complex(int n, double *re, double *im)
{
    lapack_complex_double *a = malloc(sizeof(lapack_complex_double) * (size_t)(n * n));
    lapack_complex_double *x = malloc(sizeof(lapack_complex_double) * (size_t)(n * n));
    double *s = malloc(sizeof(double) * (size_t)n);
    lapack_int rank;
    for (int i = 0; i < n * n; i++) {
        a[i] = re[i] + im[i] * I;
        x[i] = i % (n + 1) == 0;
    }
    LAPACKE_zgelss(LAPACK_ROW_MAJOR, n, n, n, a, n, x, n, s, rcond(n, n), &rank);
    for (int i = 0; i < n * n; i++) {
        re[i] = creal(x[i]);
        im[i] = cimag(x[i]);
    }
    free(s);
    free(x);
    free(a);
}
