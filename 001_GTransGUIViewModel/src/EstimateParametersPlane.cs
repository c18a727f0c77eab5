/*
 * Fits a plane transformation from point pairs by iterated least squares: a translation, a
 * rotation-only model, a four-parameter similarity, a six-parameter affine model, or none. The
 * constructor does all the work. Setup fills the from and to vectors and a first design matrix
 * linearized at a fixed starting parameter vector, and Run solves the normal equations. Then, in
 * each round, SetupIter re-linearizes at the latest parameters, RunIter solves again and
 * HasConverged tests the change. Finalize derives the variance factor, the parameter and residual
 * covariances and per-point warnings, writing residuals back into each coordinate's Result.
 * GetResults then copies estimates and uncertainties into an EstimationInfo and builds a
 * transformation object.
 */
using GTransGUI.DomainModel;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Linq;

namespace GTransGUI.ViewModel
{
    /// <summary>
    /// Observations are interleaved: point i occupies rows 2i (X) and 2i+1 (Y) of every 2n-long
    /// vector and of the design matrix, so three points give six rows.
    /// </summary>
    public class EstimateParametersPlane
    {
        IGTServiceProvider _serviceProvider;
        /// <summary>
        /// Shared with the caller, so the values that Finalize and GenerateResults write into each
        /// element's Result appear on the caller's objects.
        /// </summary>
        ResultCoordinate[] _usedCoordinates;
        EstimateParameters.EstimationType _estimationType;

        /// <summary>
        /// Column count of the design matrix and length of the parameter vector. It stays 0 for
        /// Identity and for any enum value the switch does not list.
        /// </summary>
        int _nrUnknowns;


        /// <summary>
        /// All estimation runs here, so a constructed instance already holds final results. The
        /// first solve counts as iteration 1, and each further round that fails the convergence
        /// test adds one. A fit that converges on the first re-linearization therefore reports 1,
        /// and one that exhausts a limit of M reports M + 1 with Converged false. With a limit of
        /// 0, no convergence test is made and Converged stays false.
        /// </summary>
        public EstimateParametersPlane(IGTServiceProvider serviceProvider, ResultCoordinate[] usedCoordinates, EstimateParameters.EstimationType estimationType)
        {
            _serviceProvider = serviceProvider;
            _usedCoordinates = usedCoordinates;
            _estimationType = estimationType;

            Converged = false;
            NrIterations = 0;
            switch (_estimationType)
            {
                case EstimateParameters.EstimationType.Identity:
                    _nrUnknowns = 0; break;
                case EstimateParameters.EstimationType.Translation:
                    _nrUnknowns = 2; break;
                case EstimateParameters.EstimationType.Unitary:
                    _nrUnknowns = 3; break;
                case EstimateParameters.EstimationType.Helmert:
                    _nrUnknowns = 4; break;
                case EstimateParameters.EstimationType.Affine:
                    _nrUnknowns = 6; break;
            }

            // Sized 2n by the unknown count. For Identity it has zero columns and is never solved.
            _A = DenseMatrix.Create(usedCoordinates.Length * 2, NrUnknowns, 0);
            _residuals = Vector<double>.Build.Dense(_usedCoordinates.Count() * 2, 0);
            _zMinusF0 = Vector<double>.Build.Dense(_usedCoordinates.Count() * 2, 0);

            _pt = Vector<double>.Build.Dense(_usedCoordinates.Count() * 2, 0);
            _pf = Vector<double>.Build.Dense(_usedCoordinates.Count() * 2, 0);
            _f0 = Vector<double>.Build.Dense(_usedCoordinates.Count() * 2, 0);
            // Setup must run before Run because it sets _a0, the starting point that the first
            // correction is added to.
            Setup();
            Run();
            NrIterations++;
            for (int i = 0; i < serviceProvider.Settings.UserSettings.EstimationPlaneMaxNrIterations; i++)
            {
                SetupIter();
                RunIter();
                if (HasConverged())
                {
                    Converged = true;
                    break;
                }
                NrIterations++;
            }
            // Finalize uses _ATransAInv and _a from the last solve and recomputes residuals from
            // them.
            Finalize();
        }

        /// <summary>
        /// Tests the latest solve. Each parameter's change since the previous linearization point
        /// is divided by its standard deviation from sigma0² (AᵀA)⁻¹, and the largest ratio must
        /// fall below 1e-5. For example, a change of 0.002 with σ = 0.5 gives 0.004, so iteration
        /// continues. Parameters with σ at or below 1e-9 are skipped; if all are skipped, the ratio
        /// stays 0 and the test passes. Identity always passes. As a side effect, the method
        /// refreshes residuals on every coordinate.
        /// </summary>
        private bool HasConverged()
        {
            double val = 0;

            // Residuals
            GenerateResiduals();
            // The variance factor is the residual sum of squares over the redundancy 2n −
            // unknowns; for example, 5 points in an affine fit give 10 − 6 = 4. If the redundancy
            // is 0, the double division yields infinity or NaN rather than throwing.
            _sigma0Sqrd = _residuals.DotProduct(_residuals) / (2 * _usedCoordinates.Length - NrUnknowns);

            if (_estimationType != EstimateParameters.EstimationType.Identity)
            {
                _VarA = _sigma0Sqrd * _ATransAInv;
                // Parameters
                for (int i = 0; i < NrUnknowns; i++)
                {
                    double dp = _a[i] - _a0[i];
                    double di = Math.Sqrt(_VarA[i, i]);
                    if (di > 1e-9)
                    {
                        double normalized = Math.Abs(dp / di);
                        if (normalized > val)
                        {
                            val = normalized;
                        }
                    }
                }

                if (val < 1e-5)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Design matrix: the partial derivatives of each point's modelled X and Y with respect to
        /// each parameter, evaluated at _a0.
        /// </summary>
        Matrix<double> _A;
        /// <summary>
        /// (AᵀA)⁻¹ from the latest solve, reused by HasConverged and Finalize for the covariances.
        /// </summary>
        Matrix<double> _ATransAInv;
        /// <summary>
        /// Parameter covariance sigma0² (AᵀA)⁻¹. Its diagonal gives the uncertainties that
        /// GetResults reports.
        /// </summary>
        Matrix<double> _VarA;
        /// <summary>
        /// Residual covariance sigma0² (I − H), a 2n by 2n matrix.
        /// </summary>
        Matrix<double> _VarV;


        /// <summary>
        /// Observed minus computed: target coordinates minus the model evaluated at _a0. This is
        /// the right-hand side of each solve.
        /// </summary>
        Vector<double> _zMinusF0;
        /// <summary>
        /// _a0 is the linearization point of the current solve and _a is its result. SetupIter
        /// makes _a0 refer to the previous _a, and the solve assigns a new vector to _a, so the two
        /// can be compared for convergence.
        /// </summary>
        Vector<double> _a0;
        Vector<double> _a;
        /// <summary>
        /// Target minus fitted coordinates, interleaved X/Y per point.
        /// </summary>
        Vector<double> _residuals;

        /// <summary>
        /// Source coordinates, target coordinates and the model evaluated at _a0, each interleaved
        /// X/Y per point.
        /// </summary>
        Vector<double> _pf;
        Vector<double> _pt;
        Vector<double> _f0;

        public int NrUnknowns
        {
            get { return _nrUnknowns; }
        }

        public bool Converged
        {
            get;
            set;
        }

        public int NrIterations
        {
            get;
            private set;
        }

        /// <summary>
        /// Re-linearizes around the latest estimate. It evaluates the model at _a0 into _f0,
        /// rebuilds the observed-minus-computed vector, and recomputes the design matrix with
        /// derivatives at _a0. For Identity no type branch runs, so _f0 stays zero and _A is
        /// untouched.
        /// </summary>
        void SetupIter()
        {
            _a0 = _a;
            ApplyEstimation(_pf, _a0, _f0);
            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _zMinusF0[2 * i] = _pt[2 * i] - _f0[2 * i];
                _zMinusF0[2 * i + 1] = _pt[2 * i + 1] - _f0[2 * i + 1];
            }


            switch (_estimationType)
            {
                case EstimateParameters.EstimationType.Translation:
                    SetupTranslationIter();
                    break;
                case EstimateParameters.EstimationType.Unitary:
                    SetupUnitaryIter();
                    break;
                case EstimateParameters.EstimationType.Helmert:
                    SetupHelmertIter();
                    break;
                case EstimateParameters.EstimationType.Affine:
                    SetupAffineIter();
                    break;
            }
        }

        /// <summary>
        /// Copies the from and to coordinates into _pf and _pt, and builds the first right-hand
        /// side as the target minus the coordinate's own X and Y. At each type's starting
        /// parameters (zero translation and angles, unit scales), ApplyEstimation's model reduces
        /// to the identity, so no model evaluation is done for this first step. The type-specific
        /// method then sets _a0 and the first design matrix.
        /// </summary>
        void Setup()
        {
            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _pf[2 * i] = _usedCoordinates[i].FromCoordinate.X;
                _pf[2 * i + 1] = _usedCoordinates[i].FromCoordinate.Y;
                _pt[2 * i] = _usedCoordinates[i].ToCoordinate.X;
                _pt[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y;

                _zMinusF0[2 * i] = _usedCoordinates[i].ToCoordinate.X - _usedCoordinates[i].X;
                _zMinusF0[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y - _usedCoordinates[i].Y;
            }

            switch (_estimationType)
            {

                case EstimateParameters.EstimationType.Translation:
                    SetupTranslation();
                    break;
                case EstimateParameters.EstimationType.Unitary:
                    SetupUnitary();
                    break;
                case EstimateParameters.EstimationType.Helmert:
                    SetupHelmert();
                    break;
                case EstimateParameters.EstimationType.Affine:
                    SetupAffine();
                    break;
            }
        }

        /// <summary>
        /// Translation parameters [tx, ty] start at zero. The model is linear, so each point
        /// contributes the constant rows (1, 0) and (0, 1).
        /// </summary>
        void SetupTranslation()
        {
            _a0 = Vector<double>.Build.Dense(NrUnknowns, 0);

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _A.SetRow(2 * i, new double[] { 1, 0 });
                _A.SetRow(2 * i + 1, new double[] { 0, 1 });
            }
        }
        /// <summary>
        /// Uses the same constant rows as the first step, because a translation's derivatives do
        /// not depend on the parameters.
        /// </summary>
        void SetupTranslationIter()
        {
            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _A.SetRow(2 * i, new double[] { 1, 0 });
                _A.SetRow(2 * i + 1, new double[] { 0, 1 });
            }
        }

        /// <summary>
        /// Parameters [tx, ty, α] start at zero. At α = 0 the rotation column reduces to (−y, x).
        /// </summary>
        void SetupUnitary()
        {
            _a0 = Vector<double>.Build.Dense(NrUnknowns, 0);

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _A.SetRow(2 * i, new double[] { 1, 0, -_usedCoordinates[i].Y });
                _A.SetRow(2 * i + 1, new double[] { 0, 1, +_usedCoordinates[i].X });
            }
        }
        /// <summary>
        /// Derivatives of x' = tx + x cos α − y sin α and y' = ty + x sin α + y cos α, evaluated at
        /// the current α in _a0[2] using the source coordinates.
        /// </summary>
        void SetupUnitaryIter()
        {
            double cos_alpha = Math.Cos(_a0[2]);
            double sin_alpha = Math.Sin(_a0[2]);

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                double x = _pf[2 * i];
                double y = _pf[2 * i + 1];

                _A.SetRow(2 * i, new double[] { 1, 0, -x * sin_alpha - y * cos_alpha });
                _A.SetRow(2 * i + 1, new double[] { 0, 1, +x * cos_alpha - y * sin_alpha });
            }
        }

        /// <summary>
        /// Parameters [tx, ty, s, α] start at [0, 0, 1, 0], the identity. There the scale column is
        /// (x, y) and the rotation column is (−y, x).
        /// </summary>
        void SetupHelmert()
        {
            _a0 = Vector<double>.Build.Dense(new double[] { 0, 0, 1, 0 });


            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _A.SetRow(2 * i, new double[] { 1, 0, _usedCoordinates[i].X, -_usedCoordinates[i].Y });
                _A.SetRow(2 * i + 1, new double[] { 0, 1, _usedCoordinates[i].Y, +_usedCoordinates[i].X });
            }
        }
        /// <summary>
        /// Derivatives of x' = tx + s(x cos α − y sin α) and y' = ty + s(x sin α + y cos α) with
        /// respect to s (third column) and α (fourth column), taken at _a0.
        /// </summary>
        void SetupHelmertIter()
        {
            double cos_alpha = Math.Cos(_a0[3]);
            double sin_alpha = Math.Sin(_a0[3]);
            double s0 = _a0[2];

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                double x = _pf[2 * i];
                double y = _pf[2 * i + 1];

                _A.SetRow(2 * i, new double[] { 1, 0, x * cos_alpha - y * sin_alpha, -x * s0 * sin_alpha - y * s0 * cos_alpha });
                _A.SetRow(2 * i + 1, new double[] { 0, 1, x * sin_alpha + y * cos_alpha, +x * s0 * cos_alpha - y * s0 * sin_alpha });
            }
        }

        /// <summary>
        /// Parameters [tx, ty, sx, sy, α, β] start at [0, 0, 1, 1, 0, 0], the identity. At α = β =
        /// 0 the sx column is (x, 0), sy is (0, y), α is (−y, x) and β is (−y, 0).
        /// </summary>
        void SetupAffine()
        {
            _a0 = Vector<double>.Build.Dense(new double[] { 0, 0, 1, 1, 0, 0 });

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _A.SetRow(2 * i, new double[] { 1, 0, _usedCoordinates[i].X, 0, -_usedCoordinates[i].Y, -_usedCoordinates[i].Y });
                _A.SetRow(2 * i + 1, new double[] { 0, 1, 0, _usedCoordinates[i].Y, _usedCoordinates[i].X, 0 });
            }
        }
        /// <summary>
        /// Derivatives, in column order tx, ty, sx, sy, α, β, of x' = tx + sx·x cos α − sy·y
        /// sin(α+β) and y' = ty + sx·x sin α + sy·y cos(α+β). The y axis is rotated by α + β, so β
        /// affects only the y terms.
        /// </summary>
        void SetupAffineIter()
        {
            double cos_alpha = Math.Cos(_a0[4]);
            double sin_alpha = Math.Sin(_a0[4]);
            double cos_alpha_beta = Math.Cos(_a0[4] + _a0[5]);
            double sin_alpha_beta = Math.Sin(_a0[4] + _a0[5]);

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                double x = _pf[2 * i];
                double y = _pf[2 * i + 1];


                double s0b0 = _a0[3];
                double s0 = _a0[2];

                _A.SetRow(2 * i, new double[] { 1, 0, x * cos_alpha, (0 - y) * sin_alpha_beta, -x * s0 * sin_alpha - y * s0b0 * cos_alpha_beta, -y * s0b0 * cos_alpha_beta });
                _A.SetRow(2 * i + 1, new double[] { 0, 1, x * sin_alpha, y * cos_alpha_beta, x * s0 * cos_alpha - y * s0b0 * sin_alpha_beta, -y * s0b0 * sin_alpha_beta });
            }
        }

        /// <summary>
        /// Evaluates the model with parameters a on the interleaved source coordinates pf and
        /// writes the results into the third argument, which SetupIter passes as _f0. Angles are in
        /// radians. Identity matches no case and leaves the output unchanged.
        /// </summary>
        void ApplyEstimation(Vector<double> pf, Vector<double> a, Vector<double> pt)
        {
            switch (_estimationType)
            {
                case EstimateParameters.EstimationType.Translation:
                    {
                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            pt[2 * i] = a[0] + (pf[2 * i]);
                            pt[2 * i + 1] = a[1] + (pf[2 * i + 1]);
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Unitary:
                    {
                        double cosAlpha = Math.Cos(a[2]);
                        double sinAlpha = Math.Sin(a[2]);
                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            double pfX = pf[2 * i];
                            double pfY = pf[2 * i + 1];

                            pt[2 * i] = a[0] + (pfX * cosAlpha - pfY * sinAlpha);
                            pt[2 * i + 1] = a[1] + (pfX * sinAlpha + pfY * cosAlpha);
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Helmert:
                    {
                        double cos_alpha = Math.Cos(a[3]);
                        double sin_alpha = Math.Sin(a[3]);

                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            double psx = pf[2 * i];
                            double psy = pf[2 * i + 1];

                            pt[2 * i] = a[0] + (psx * a[2] * cos_alpha - psy * a[2] * sin_alpha);
                            pt[2 * i + 1] = a[1] + (psx * a[2] * sin_alpha + psy * a[2] * cos_alpha);
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Affine:
                    {
                        double cos_alpha = Math.Cos(a[4]);
                        double sin_alpha = Math.Sin(a[4]);

                        double cos_alpha_beta = Math.Cos(a[4] + a[5]);
                        double sin_alpha_beta = Math.Sin(a[4] + a[5]);

                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            double psx = pf[2 * i];
                            double psy = pf[2 * i + 1];

                            pt[2 * i] = a[0] + (psx * a[2] * cos_alpha - psy * a[3] * sin_alpha_beta);
                            pt[2 * i + 1] = a[1] + (psx * a[2] * sin_alpha + psy * a[3] * cos_alpha_beta);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Gauss–Newton step by the normal equations: the correction is x = (AᵀA)⁻¹ Aᵀ (z − f0) and
        /// the new estimate is a = a0 + x. The inverse is kept for the covariance steps. AᵀA must
        /// be nonsingular, so the points must determine all unknowns; for example, a Helmert fit
        /// from a single point has a 2 by 4 A and a rank-deficient AᵀA.
        /// </summary>
        void Run()
        {
            if (_estimationType != EstimateParameters.EstimationType.Identity)
            {

                var ATrans = _A.Transpose();
                var ATransA = ATrans.Multiply(_A);
                _ATransAInv = ATransA.Inverse();
                var x = _ATransAInv.Multiply(ATrans).Multiply(_zMinusF0);
                _a = _a0 + x;
            }

        }

        /// <summary>
        /// Same solve as Run, repeated after each re-linearization. HasConverged then compares the
        /// new _a with _a0.
        /// </summary>
        void RunIter()
        {
            if (_estimationType != EstimateParameters.EstimationType.Identity)
            {
                var ATrans = _A.Transpose();
                var ATransA = ATrans.Multiply(_A);
                _ATransAInv = ATransA.Inverse();
                var x = _ATransAInv.Multiply(ATrans).Multiply(_zMinusF0);
                _a = _a0 + x;
            }
        }

        /// <summary>
        /// Recomputes residuals and the variance factor from the final estimate, then forms H =
        /// A(AᵀA)⁻¹Aᵀ, so that sigma0² (I − H) is the residual covariance. Each point's uncertainty
        /// is the square root of the sum of its X and Y residual variances: 0.0004 and 0.0005 give
        /// 0.03. A Result.Length of 0.09 then gives a normalized residual of 3, which is flagged
        /// when it is above the user warning level. For Identity, only residuals and the variance
        /// factor are set.
        /// </summary>
        void Finalize()
        {
            GenerateResiduals();
            _sigma0Sqrd = _residuals.DotProduct(_residuals) / (2 * _usedCoordinates.Length - NrUnknowns);
            if (_estimationType != EstimateParameters.EstimationType.Identity)
            {
                _VarA = _sigma0Sqrd * _ATransAInv;

                Matrix<double> I = Matrix<double>.Build.DenseIdentity(2 * _usedCoordinates.Length);
                Matrix<double> H = _A.Multiply(_ATransAInv).Multiply(_A.Transpose());
                Matrix<double> IH = (I - H).Multiply(_sigma0Sqrd);
                _VarV = IH;


                var level = _serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning;

                for (int i = 0; i < _usedCoordinates.Length; i++)
                {
                    var v11 = _VarV[(2 * i), (2 * i)];
                    var v22 = _VarV[(2 * i + 1), (2 * i + 1)];
                    _usedCoordinates[i].Result.StdUncertainty = Math.Sqrt(v11 + v22);
                    _usedCoordinates[i].Result.NormalizedResidual = _usedCoordinates[i].Result.Length / _usedCoordinates[i].Result.StdUncertainty;
                    // The comparison is strict, so a value equal to the level is not flagged. The
                    // flag is cleared as well as set, so an earlier fit's warning does not linger.
                    if (_usedCoordinates[i].Result.NormalizedResidual > level)
                    {
                        _usedCoordinates[i].Result.HasWarning = true;
                    }
                    else
                    {
                        _usedCoordinates[i].Result.HasWarning = false;
                    }
                }
            }
        }

        /// <summary>
        /// Computes target minus model at the current _a from each coordinate's own X and Y, in
        /// closed form per type. It then copies each pair into Result.VX/VY and calls Refresh. For
        /// Identity the residual is simply the target minus the coordinate.
        /// </summary>
        void GenerateResiduals()
        {
            switch (_estimationType)
            {
                case EstimateParameters.EstimationType.Identity:
                    {
                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            _residuals[2 * i] = _usedCoordinates[i].ToCoordinate.X - _usedCoordinates[i].X;
                            _residuals[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y - _usedCoordinates[i].Y;
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Translation:
                    {
                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            _residuals[2 * i] = _usedCoordinates[i].ToCoordinate.X - (_a[0] + _usedCoordinates[i].X);
                            _residuals[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y - (_a[1] + _usedCoordinates[i].Y);
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Unitary:
                    {
                        double cos_alpha = Math.Cos(_a[2]);
                        double sin_alpha = Math.Sin(_a[2]);

                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            _residuals[2 * i] = _usedCoordinates[i].ToCoordinate.X - (_a[0] + _usedCoordinates[i].X * cos_alpha - _usedCoordinates[i].Y * sin_alpha);
                            _residuals[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y - (_a[1] + _usedCoordinates[i].X * sin_alpha + _usedCoordinates[i].Y * cos_alpha);
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Helmert:
                    {
                        double cos_alpha = Math.Cos(_a[3]);
                        double sin_alpha = Math.Sin(_a[3]);

                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            _residuals[2 * i] = _usedCoordinates[i].ToCoordinate.X - (_a[0] + _a[2] * _usedCoordinates[i].X * cos_alpha - _a[2] * _usedCoordinates[i].Y * sin_alpha);
                            _residuals[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y - (_a[1] + _a[2] * _usedCoordinates[i].X * sin_alpha + _a[2] * _usedCoordinates[i].Y * cos_alpha);
                        }
                        break;
                    }
                case EstimateParameters.EstimationType.Affine:
                    {
                        double cos_alpha = Math.Cos(_a[4]);
                        double sin_alpha = Math.Sin(_a[4]);
                        double cos_alpha_beta = Math.Cos(_a[4] + _a[5]);
                        double sin_alpha_beta = Math.Sin(_a[4] + _a[5]);


                        for (int i = 0; i < _usedCoordinates.Length; i++)
                        {
                            double scale_factor_affinity = _a[3];

                            _residuals[2 * i] = _usedCoordinates[i].ToCoordinate.X - (_a[0] + _a[2] * _usedCoordinates[i].X * cos_alpha - scale_factor_affinity * _usedCoordinates[i].Y * sin_alpha_beta);
                            _residuals[2 * i + 1] = _usedCoordinates[i].ToCoordinate.Y - (_a[1] + _a[2] * _usedCoordinates[i].X * sin_alpha + scale_factor_affinity * _usedCoordinates[i].Y * cos_alpha_beta);
                        }
                        break;
                    }
            }

            // Runs for every type, so each call overwrites the residuals of all coordinates.
            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                _usedCoordinates[i].Result.VX = _residuals[2 * i];
                _usedCoordinates[i].Result.VY = _residuals[2 * i + 1];
                _usedCoordinates[i].Result.Refresh();
            }
        }

        /// <summary>
        /// Variance factor from the latest residuals, recomputed in HasConverged and Finalize.
        /// </summary>
        double _sigma0Sqrd;

        /// <summary>
        /// Copies into info the unit-weight standard uncertainty, the estimates, and the square
        /// roots of the matching VarA diagonal entries. Angles are converted from radians to
        /// degrees, so 0.01 rad gives about 0.573°. The method relies on the constructor having run
        /// Finalize. For Identity, only the overall uncertainty and the residual maxima are set.
        /// </summary>
        public GTransCLR.TransformationPlaneSixParameter GetResults(EstimationInfo info)
        {
            info.StandardUncertainty = Math.Sqrt(_sigma0Sqrd);

            if (_estimationType != EstimateParameters.EstimationType.Identity)
            {
                info.TranslationX = _a[0];
                info.TranslationY = _a[1];

                info.TranslationXStdUn = Math.Sqrt(_VarA[0, 0]);
                info.TranslationYStdUn = Math.Sqrt(_VarA[1, 1]);
                switch (_estimationType)
                {
                    case EstimateParameters.EstimationType.Unitary:
                        info.Rotation = _a[2] * 180 / Math.PI;
                        info.RotationStdUn = Math.Sqrt(_VarA[2, 2]) * 180 / Math.PI;
                        break;

                    case EstimateParameters.EstimationType.Helmert:
                        info.ScaleX = _a[2];
                        info.Rotation = _a[3] * 180 / Math.PI;

                        info.ScaleXStdUn = Math.Sqrt(_VarA[2, 2]);
                        info.RotationStdUn = Math.Sqrt(_VarA[3, 3]) * 180 / Math.PI;
                        break;

                    case EstimateParameters.EstimationType.Affine:
                        info.ScaleX = _a[2];
                        info.ScaleY = _a[3];
                        info.Rotation = _a[4] * 180 / Math.PI;
                        info.Affinity = _a[5] * 180 / Math.PI;

                        info.ScaleXStdUn = Math.Sqrt(_VarA[2, 2]);
                        info.ScaleYStdUn = Math.Sqrt(_VarA[3, 3]);

                        info.RotationStdUn = Math.Sqrt(_VarA[4, 4]) * 180 / Math.PI;
                        info.AffinityStdUn = Math.Sqrt(_VarA[5, 5]) * 180 / Math.PI;
                        break;
                }
            }

            // These start at double.MinValue so the first point replaces them; with no points they
            // stay there. The maxima are signed, so a residual of −5 does not beat +1.
            info.MaxVX = double.MinValue;
            info.MaxVY = double.MinValue;
            info.MaxLength = double.MinValue;
            info.EstimationType = _estimationType;
            info.NrUsed = _usedCoordinates.Length;

            for (int i = 0; i < _usedCoordinates.Length; i++)
            {
                if (_usedCoordinates[i].Result.VX > info.MaxVX)
                {
                    info.MaxVX = _usedCoordinates[i].Result.VX;
                }

                if (_usedCoordinates[i].Result.VY > info.MaxVY)
                {
                    info.MaxVY = _usedCoordinates[i].Result.VY;
                }

                if (_usedCoordinates[i].Result.Length > info.MaxLength)
                {
                    info.MaxLength = _usedCoordinates[i].Result.Length;
                }
            }

            return Transformation(info);

        }

        /// <summary>
        /// Starts from a six-parameter transformation holding the values {1, 0, 0, 1, 0, 0} and
        /// wraps it in a TransformationPlaneSixParameterViewModel. It sets the type and estimates
        /// on the view model, converting angles to degrees, and returns the wrapped object. For
        /// Identity the view model is created but nothing is set on it.
        /// </summary>
        GTransCLR.TransformationPlaneSixParameter Transformation(EstimationInfo info)
        {
            GTransCLR.TransformationPlaneSixParameter trans = new GTransCLR.TransformationPlaneSixParameter("", "", "", false, null, new GTransCLR.Uuid(0, 0)) { Values = new double[6] { 1, 0, 0, 1, 0, 0 } };
            switch (_estimationType)
            {
                case EstimateParameters.EstimationType.Identity:
                    TransformationPlaneSixParameterViewModel viewModel0 = new TransformationPlaneSixParameterViewModel(null, trans);
                    break;
                case EstimateParameters.EstimationType.Translation:
                    TransformationPlaneSixParameterViewModel viewModel = new TransformationPlaneSixParameterViewModel(null, trans);
                    viewModel.SixParameterType = TransformationPlaneSixParameterViewModel.SixParameterTypeEnum.Translation;
                    viewModel.TranslationX = _a[0];
                    viewModel.TranslationY = _a[1];
                    break;
                case EstimateParameters.EstimationType.Unitary:
                    TransformationPlaneSixParameterViewModel viewModel2 = new TransformationPlaneSixParameterViewModel(null, trans);
                    viewModel2.SixParameterType = TransformationPlaneSixParameterViewModel.SixParameterTypeEnum.Unitary;
                    viewModel2.TranslationX = _a[0];
                    viewModel2.TranslationY = _a[1];
                    viewModel2.Rotation = _a[2] * 180 / Math.PI;
                    break;
                case EstimateParameters.EstimationType.Helmert:
                    TransformationPlaneSixParameterViewModel viewModel3 = new TransformationPlaneSixParameterViewModel(null, trans);
                    viewModel3.SixParameterType = TransformationPlaneSixParameterViewModel.SixParameterTypeEnum.Helmert;
                    viewModel3.TranslationX = _a[0];
                    viewModel3.TranslationY = _a[1];
                    viewModel3.ScaleX = _a[2];
                    viewModel3.Rotation = _a[3] * 180 / Math.PI;
                    break;
                case EstimateParameters.EstimationType.Affine:
                    TransformationPlaneSixParameterViewModel viewModel4 = new TransformationPlaneSixParameterViewModel(null, trans);
                    viewModel4.SixParameterType = TransformationPlaneSixParameterViewModel.SixParameterTypeEnum.Affine;
                    viewModel4.TranslationX = _a[0];
                    viewModel4.TranslationY = _a[1];
                    viewModel4.ScaleX = _a[2];
                    viewModel4.ScaleY = _a[3];
                    viewModel4.Rotation = _a[4] * 180 / Math.PI;
                    viewModel4.Affinity = _a[5] * 180 / Math.PI;
                    break;
            }
            return trans;
        }

    }
}
