using System.IO;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.DepreciationEntries;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DepreciationCalculationWorksheet
{
  /// <summary>
  /// Worksheet comparing each fixed asset's depreciation recalculated on a 360-day basis with what
  /// is already posted for the period, offering an adjustment entry for the difference.
  /// </summary>
  [ProtoContract]
  internal sealed class DepreciationCalculationWorksheetView : Report2<TwoAccountsWebdotNet.Model.DepreciationCalculationWorksheet>
  {
    private const int DAYS_PER_YEAR = 360;
    private const int DAYS_PER_MONTH = 30;

    public override string Name
    {
      get { return Strings.DepreciationCalculationWorksheet; }
    }

    public override BusinessTemplate ParentHandler
    {
      get
      {
        return new DepreciationCalculationWorksheetList
        {
          FileID = FileID
        };
      }
    }

    public override BusinessTemplate EditHandler
    {
      get
      {
        return new DepreciationCalculationWorksheetForm
        {
          FileID = FileID,
          Key = Key
        };
      }
    }

    /// <summary>
    /// One row per fixed asset with Method, Recalculated, Entries and Difference columns; rows
    /// whose cells are all zero are dropped by ExcludeIfZero.
    /// </summary>
    public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.DepreciationCalculationWorksheet report)
    {
      var viewModel = new Report2.ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()) };

      viewModel.Columns.Add(new Report2.Column { Name = Strings.Method });
      viewModel.Columns.Add(new Report2.Column { Name = Strings.RecalculatedDepreciation });
      viewModel.Columns.Add(new Report2.Column { Name = Strings.DepreciationEntries });
      viewModel.Columns.Add(new Report2.Column { Name = Strings.Difference, IsBold = true });

      // Single throws unless exactly one base currency exists, so the report fails without one.
      var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();
      var depreciationLines = new System.Collections.Generic.List<TwoAccountsWebdotNet.Model.DepreciationEntry.Line>();

      // Transactions up to ToDate are kept, not just the period, so acquisition debits made before
      // FromDate still set cost and date.
      var fixedAssets = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.FixedAsset>().OrderBy(x => x.NameWithCode);

      // Get all transactions up to report end date
      var allTransactions = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
        .CalculateInventoryCostOfGoodsSold()
        .Where(x => x.Date <= report.ToDate && x.FixedAsset != null)
        .ToArray();

      foreach (var asset in fixedAssets)
      {
        // Skip disposed fixed assets that were disposed before report start date
        if (asset.DisposedFixedAsset && (asset.DisposalDate.HasValue && asset.DisposalDate.Value < report.FromDate))
          continue;

        // Every ledger line here has a non-null FixedAsset because of the earlier filter, so .Key
        // is safe to read.
        var assetTransactions = allTransactions.Where(x => x.FixedAsset.Key == asset.Key).ToArray();

        // Get depreciation already entered for the period
        var existingAccumulatedDepreciation = assetTransactions
          .Where(x => x.GeneralLedgerAccount.IsControlAccountForFixedAssetsAccumulatedDepreciation)
          .Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate)
          .Sum(x => x.BaseAmount) * -1; // Credit is negative, so negate it

        // Assets with no positive debit to the fixed assets control account are left out entirely,
        // even if depreciation was posted to them.
        var acquisitionInfo = GetAcquisitionInfo(asset, assetTransactions, report.FromDate, report.ToDate);

        if (!acquisitionInfo.ShouldIncludeInReport)
          continue;

        // Calculate recalculated depreciation for the period using custom 360-day calculation
        var recalculatedDepreciation = CalculateDepreciationForPeriod(asset, acquisitionInfo, report.FromDate,
          asset.DisposedFixedAsset && asset.DisposalDate.HasValue && asset.DisposalDate.Value < report.ToDate ? asset.DisposalDate.Value : report.ToDate,
          baseCurrency);
        // NameWithCode is also the sort key above, so rows appear in the same order as the asset
        // list.
        var row = new Report2.SimpleRow { Name = asset.NameWithCode, ExcludeIfZero = true };

        // Method column
        row.Cells.Add(new Report2.Cell { TextValue = asset.DepreciationMethod.ToString() });

        // Recalculated depreciation column
        row.Cells.Add(new Report2.Cell { Value = recalculatedDepreciation });
        
        // Depreciation entries column (with link to drill down)
        var difference = recalculatedDepreciation - existingAccumulatedDepreciation;
        row.Cells.Add(new Report2.Cell 
        { 
          Value = existingAccumulatedDepreciation,
          HttpHandler = new DepreciationCalculationWorksheetDepreciationEntries
          {
            FileID = FileID,
            FixedAsset = asset.Key,
            FromDate = report.FromDate,
            ToDate = report.ToDate
          }
        });

        // Difference column
        row.Cells.Add(new Report2.Cell { Value = difference });

        // Only add to list if there's a non-zero difference
        if (difference != 0)
        {
          // The line amount is the signed difference: negative when more was posted than
          // recalculated, positive when the entry is short.
          depreciationLines.Add(new TwoAccountsWebdotNet.Model.DepreciationEntry.Line
          {
            FixedAsset = asset.Key,
            Amount = difference
          });
        }

        viewModel.Rows.Add(row);
      }

      // Added after the loop so the total sums every asset row above it.
      viewModel.Rows.Add(new Report2.TotalRow());

      // Create depreciation entry custom button if there are lines to enter
      if (depreciationLines.Any())
      {
        // Dated at the period end and described by the subtitle, so the prefilled entry shows
        // which period it adjusts.
        var entry = new TwoAccountsWebdotNet.Model.DepreciationEntry
        {
          Date = report.ToDate,
          Description = viewModel.Subtitle,
          Lines = depreciationLines.ToArray()
        };
        
        // The entry travels protobuf-serialized as the button's Data, so DepreciationEntry must
        // stay a protobuf contract for the form to read it back.
        using (var stream = new MemoryStream())
        {
          Serializer.Serialize(stream, entry);
          viewModel.CustomButton = new Report2.FormButton 
          { 
            Name = Strings.NewDepreciationEntry,
            HttpHandler = new DepreciationEntryForm { FileID = FileID, Referrer = ToUrl() },
            Data = stream.ToArray()
          };
        }
      }
      else
      {
        viewModel.CustomMessage = "Nothing is required.";
      }
      
      return viewModel;
    }

    /// <summary>
    /// Inclusive 360-day count: each month is 30 days, so 1 Jan to 31 Dec gives 11*30 + (30-1) + 1
    /// = 360.
    /// </summary>
    private int CalculateDays360(System.DateTime startDate, System.DateTime endDate)
    {
      // US (NASD) 360 convention
      // https://support.microsoft.com/en-us/office/days360-function-b9a509fd-49ef-407e-94df-0cbda5718c2a
      
      // Get day, month, year for both dates
      int startDay = System.Math.Min(startDate.Day, DAYS_PER_MONTH);
      // Any day of 31 is already clamped to 30 here, so the later checks only confirm this value.
      int endDay = System.Math.Min(endDate.Day, DAYS_PER_MONTH);
      
      // If start day is 31, change it to 30
      if (startDate.Day == 31)
      {
        startDay = DAYS_PER_MONTH;
      }
      
      // If end day is 31 and start day is 30 or 31, change end day to 30
      if (endDate.Day == 31 && startDay == DAYS_PER_MONTH)
      {
        endDay = DAYS_PER_MONTH;
      }
      
      // Calculate difference
      int yearDiff = endDate.Year - startDate.Year;
      int monthDiff = endDate.Month - startDate.Month;
      // Can be negative across month ends, e.g. 31 Jan to 1 Feb gives 30 + (1-30) + 1 = 2, which
      // the month term offsets.
      int dayDiff = endDay - startDay;

      // Days = (yearDiff * 360) + (monthDiff * 30) + dayDiff + 1 (inclusive)
      return yearDiff * DAYS_PER_YEAR + monthDiff * DAYS_PER_MONTH + dayDiff + 1;
    }

    /// <summary>
    /// Whole months only: day differences under 30 truncate to zero, e.g. 15 Jan to 14 Mar gives 2
    /// + (-1/30 → 0) = 2.
    /// </summary>
    private int CalculateMonths360(System.DateTime startDate, System.DateTime endDate)
    {
      // US (NASD) 360 convention for months
      int yearDiff = endDate.Year - startDate.Year;
      int monthDiff = endDate.Month - startDate.Month;
      int dayDiff = endDate.Day - startDate.Day;

      // Calculate months with partial month adjustment
      return yearDiff * 12 + monthDiff + dayDiff / DAYS_PER_MONTH;
    }

    private AcquisitionInfo GetAcquisitionInfo(
      TwoAccountsWebdotNet.Model.FixedAsset asset,
      GeneralLedgerTransaction[] transactions,
      System.DateTime periodStart,
      System.DateTime periodEnd)
    {
      // Find all debits to the fixed assets control account
      var assetTransactions = transactions
        .Where(x => x.GeneralLedgerAccount.IsControlAccountForFixedAssets && x.BaseAmount > 0)
        .OrderBy(x => x.Date)
        .ToArray();

      // No capitalising debit means no acquisition date or cost, so the asset is excluded.
      if (!assetTransactions.Any())
      {
        return new AcquisitionInfo { ShouldIncludeInReport = false };
      }

      // The earliest debit sets the depreciation start; all later debits are added to cost as if
      // present from that date.
      var acquisitionTransaction = assetTransactions.First();
      var acquisitionDate = acquisitionTransaction.Date;
      var acquisitionCost = assetTransactions.Sum(x => x.BaseAmount); // Total acquisition cost

      // Assets acquired after the period end are excluded rather than shown at zero.
      bool shouldInclude = acquisitionDate <= periodEnd;

      var info = new AcquisitionInfo
      {
        AcquisitionDate = acquisitionDate,
        AcquisitionCost = acquisitionCost,
        ShouldIncludeInReport = shouldInclude,
        SalvageValue = asset.SalvageValue,
        UsefulLifeYears = asset.UsefulLifeYears ?? GetDefaultUsefulLife(asset),
        DepreciationMethod = asset.DepreciationMethod
      };

      return info;
    }

    private decimal CalculateDepreciationForPeriod(
      TwoAccountsWebdotNet.Model.FixedAsset asset,
      AcquisitionInfo acquisitionInfo,
      System.DateTime periodStart,
      System.DateTime periodEnd,
      BaseCurrency baseCurrency)
    {
      // The next two checks return early for assets not yet held; the result is whole-life
      // depreciation up to periodEnd minus that up to the day before periodStart.
      if (acquisitionInfo.AcquisitionDate > periodEnd)
      {
        return 0;
      }

      // Start calculation from max(acquisition date, period start date)
      // This ensures we only calculate depreciation for the period being shown,
      // avoiding including accumulated depreciation from earlier years.
      var calculationStartDate = acquisitionInfo.AcquisitionDate > periodStart
        ? acquisitionInfo.AcquisitionDate
        : periodStart;

      // Ensure we don't calculate for a future period
      if (calculationStartDate > periodEnd)
      {
        return 0;
      }

      // Days from start date to report date (DD, inclusive)
      // For a single day, ToDate - FromDate = 0, but DD(ToDate, FromDate) = 1, so done for 1 day
      int totalDays = CalculateDays360(calculationStartDate, periodEnd);
      // Reached only if the 360-day count turns non-positive, which can happen when day clamping
      // reverses very short spans.
      if (totalDays <= 0)
      {
        return 0;
      }

      // Calculate accumulated depreciation up to periodStart - 1 day
      // This represents the accumulated depreciation at the start of the period
      var accumulatedDepreciationBeforePeriod = CalculateAccumulatedDepreciationTillDate(
        acquisitionInfo,
        periodStart.AddDays(-1));

      // Calculate accumulated depreciation till report end date
      // This is recalculated from scratch using the 360-day convention
      var accumulatedDepreciationTillDate = CalculateAccumulatedDepreciationTillDate(
        acquisitionInfo,
        periodEnd);

      // The difference is the depreciation for the period
      var recalculatedDepreciation = accumulatedDepreciationTillDate - accumulatedDepreciationBeforePeriod;

      // Round to currency decimal places
      return baseCurrency.Round(recalculatedDepreciation);
    }

    private decimal CalculateAccumulatedDepreciationTillDate(AcquisitionInfo acquisitionInfo, System.DateTime tillDate)
    {
      if (acquisitionInfo.AcquisitionDate > tillDate)
      {
        return 0;
      }

      decimal accumulatedDepreciation = 0;
      decimal currentBookValue = acquisitionInfo.AcquisitionCost;
      var currentPeriodStart = acquisitionInfo.AcquisitionDate;
      int yearNumber = 1;

      // Calculate depreciation for each full year or partial year
      while (currentPeriodStart <= tillDate && yearNumber <= acquisitionInfo.UsefulLifeYears)
      {
        // Calculate period end: current period start + 1 year - 1 day
        // This gives us the end of this depreciation year
        var periodEnd = currentPeriodStart.AddYears(1).AddDays(-1);

        // If period end exceeds report date, use report date as end
        if (periodEnd > tillDate)
        {
          periodEnd = tillDate;
        }

        // Calculate days in this period using 360-day convention
        int daysInPeriod = CalculateDays360(currentPeriodStart, periodEnd);
        if (daysInPeriod <= 0)
        {
          break;
        }

        // Calculate depreciation for this year with proration
        var yearDepreciation = CalculateYearDepreciation360(
          acquisitionInfo,
          yearNumber,
          daysInPeriod,
          currentBookValue);

        accumulatedDepreciation += yearDepreciation;
        currentBookValue -= yearDepreciation;

        // Stop if book value has reached salvage value
        if (currentBookValue <= acquisitionInfo.SalvageValue)
        {
          break;
        }

        // Move to next period: start of next depreciation year
        currentPeriodStart = periodEnd.AddDays(1);
        yearNumber++;
      }

      return accumulatedDepreciation;
    }

    private decimal CalculateYearDepreciation360(
      AcquisitionInfo acquisitionInfo,
      int yearNumber,
      int daysInPeriod,
      decimal bookValueAtStart)
    {
      switch (acquisitionInfo.DepreciationMethod)
      {
        // Every method is prorated by daysInPeriod/360, so a full depreciation year of 360 days
        // gives the full annual charge.
        case TwoAccountsWebdotNet.Model.Enums.DepreciationMethod.StraightLine:
          return CalculateStraightLine360(acquisitionInfo, daysInPeriod, bookValueAtStart);

        case TwoAccountsWebdotNet.Model.Enums.DepreciationMethod.DoubleDeclining:
          return CalculateDoubleDeclining360(acquisitionInfo, yearNumber, daysInPeriod, bookValueAtStart);

        case TwoAccountsWebdotNet.Model.Enums.DepreciationMethod.SumOfYears:
          return CalculateSumOfYears360(acquisitionInfo, yearNumber, daysInPeriod, bookValueAtStart);

        default:
          return CalculateStraightLine360(acquisitionInfo, daysInPeriod, bookValueAtStart);
      }
    }

    private decimal CalculateStraightLine360(AcquisitionInfo acquisitionInfo, int daysInPeriod, decimal bookValueAtStart)
    {
      // Straight line depreciation: (Cost - Salvage) × (Days / (UsefulLife × 360))
      var depreciableAmount = acquisitionInfo.AcquisitionCost - acquisitionInfo.SalvageValue;
      var totalDaysInLife = acquisitionInfo.UsefulLifeYears * DAYS_PER_YEAR;
      // Example: cost 10,000, salvage 1,000, life 5 years, 360 days gives 9,000*360/1800 = 1,800.
      var periodDepreciation = depreciableAmount * daysInPeriod / totalDaysInLife;

      // Don't depreciate below salvage value
      var maxDepreciation = bookValueAtStart - acquisitionInfo.SalvageValue;
      return System.Math.Min(periodDepreciation, maxDepreciation);
    }

    private decimal CalculateDoubleDeclining360(
      AcquisitionInfo acquisitionInfo,
      int yearNumber,
      int daysInPeriod,
      decimal bookValueAtStart)
    {
      // Double declining balance: Book Value × (2 / Useful Life) × (Days / 360)
      // Stop when book value reaches salvage value
      if (bookValueAtStart <= acquisitionInfo.SalvageValue)
      {
        return 0;
      }

      // Computed as double, then cast to decimal; for a 5-year life this gives 0.4.
      var annualRate = 2d / acquisitionInfo.UsefulLifeYears;
      var periodDepreciation = bookValueAtStart * (decimal)annualRate * daysInPeriod / DAYS_PER_YEAR;

      // Ensure we don't depreciate below salvage value
      var maxDepreciation = bookValueAtStart - acquisitionInfo.SalvageValue;

      // If we're near the end of useful life, use straight line for remainder
      var yearsRemaining = acquisitionInfo.UsefulLifeYears - yearNumber + 1;
      if (yearsRemaining > 0)
      {
        // Prorated by days like the declining charge, so a short partial year takes only its
        // share.
        var straightLineRate = (bookValueAtStart - acquisitionInfo.SalvageValue) / yearsRemaining * daysInPeriod / DAYS_PER_YEAR;
        if (straightLineRate > periodDepreciation)
        {
          periodDepreciation = straightLineRate;
        }
      }

      // The cap keeps book value from falling below salvage value in any year.
      return System.Math.Min(periodDepreciation, maxDepreciation);
    }

    private decimal CalculateSumOfYears360(
      AcquisitionInfo acquisitionInfo,
      int yearNumber,
      int daysInPeriod,
      decimal bookValueAtStart)
    {
      // Sum of years digits: (Remaining Life / Sum of Years) × (Cost - Salvage) × (Days / 360)
      var depreciableAmount = acquisitionInfo.AcquisitionCost - acquisitionInfo.SalvageValue;
      // Integer arithmetic is exact here since n(n+1) is always even: a 5-year life gives 15.
      var sumOfYears = acquisitionInfo.UsefulLifeYears * (acquisitionInfo.UsefulLifeYears + 1) / 2;
      var remainingLife = acquisitionInfo.UsefulLifeYears - yearNumber + 1;

      // Year 1 of 5 takes 5/15, year 2 takes 4/15, and so on.
      var fraction = (decimal)remainingLife / sumOfYears;
      var annualDepreciation = depreciableAmount * fraction;
      var periodDepreciation = annualDepreciation * daysInPeriod / DAYS_PER_YEAR;

      // Don't depreciate below salvage value
      var maxDepreciation = bookValueAtStart - acquisitionInfo.SalvageValue;
      return System.Math.Min(periodDepreciation, maxDepreciation);
    }

    private int GetDefaultUsefulLife(TwoAccountsWebdotNet.Model.FixedAsset asset)
    {
      return 0;
    }

    /// <summary>
    /// Per-asset values worked out once and shared by every year of the calculation.
    /// </summary>
    private class AcquisitionInfo
    {
      public System.DateTime AcquisitionDate { get; set; }
      public decimal AcquisitionCost { get; set; }
      public decimal SalvageValue { get; set; }
      public int UsefulLifeYears { get; set; }
      public TwoAccountsWebdotNet.Model.Enums.DepreciationMethod DepreciationMethod { get; set; }
      public bool ShouldIncludeInReport { get; set; }
    }
  }
}
