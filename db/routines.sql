-- 雀友管理系统的存储函数与存储过程（由 db/start.sh 用 mysql 客户端加载）
DELIMITER //

-- 下一个开台单号 houserecord.sno：日期 + 4 位流水
CREATE FUNCTION f_nextsn() RETURNS VARCHAR(30) READS SQL DATA
BEGIN
  DECLARE prefix VARCHAR(8) DEFAULT DATE_FORMAT(NOW(), '%Y%m%d');
  DECLARE n INT;
  SELECT IFNULL(MAX(CAST(SUBSTRING(sno, 9) AS UNSIGNED)), 0) + 1 INTO n FROM houserecord WHERE sno LIKE CONCAT(prefix, '%');
  RETURN CONCAT(prefix, LPAD(n, 4, '0'));
END//

-- 下一个点单编号 order.orderCode：日期 + 4 位流水
CREATE FUNCTION f_nextbh() RETURNS VARCHAR(30) READS SQL DATA
BEGIN
  DECLARE prefix VARCHAR(8) DEFAULT DATE_FORMAT(NOW(), '%Y%m%d');
  DECLARE n INT;
  SELECT IFNULL(MAX(CAST(SUBSTRING(orderCode, 9) AS UNSIGNED)), 0) + 1 INTO n FROM `order` WHERE orderCode LIKE CONCAT(prefix, '%');
  RETURN CONCAT(prefix, LPAD(n, 4, '0'));
END//

-- 清除某时段的业务数据（已结账的开台记录及其计时、点单、押金，和该时段的各类流水）
CREATE PROCEDURE clearBusDataByTime(IN beginTime DATETIME, IN endTime DATETIME)
BEGIN
  CREATE TEMPORARY TABLE tmp_record AS SELECT id, orderId FROM houserecord WHERE state = 0 AND insertedTime BETWEEN beginTime AND endTime;
  DELETE FROM timeslice WHERE recordId IN (SELECT id FROM tmp_record);
  DELETE FROM deposit WHERE recordId IN (SELECT id FROM tmp_record);
  DELETE FROM houseunion WHERE `from` IN (SELECT id FROM tmp_record) OR `to` IN (SELECT id FROM tmp_record);
  DELETE FROM orderdetail WHERE orderId IN (SELECT orderId FROM `order` WHERE recordId IN (SELECT id FROM tmp_record));
  DELETE FROM `order` WHERE recordId IN (SELECT id FROM tmp_record);
  DELETE FROM houserecord WHERE id IN (SELECT id FROM tmp_record);
  DROP TEMPORARY TABLE tmp_record;
  DELETE FROM returnorder WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM materialsaledetail WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM rechargerecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM exchangerecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM debtrecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM debtclearrecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM payment WHERE payTime BETWEEN beginTime AND endTime;
  DELETE FROM shiftworkrecord WHERE shId IN (SELECT id FROM shiftwork WHERE `time` BETWEEN beginTime AND endTime);
  DELETE FROM shiftwork WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM productrecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM productstock WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM materialrecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM materialstock WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM opelog WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM loginlog WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM printlog WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM callrecord WHERE `time` BETWEEN beginTime AND endTime;
  DELETE FROM housefault WHERE faultTime BETWEEN beginTime AND endTime;
END//

-- 清除全部业务数据，包厢回到空闲
CREATE PROCEDURE clearBusData()
BEGIN
  DELETE FROM houserecord; DELETE FROM timeslice; DELETE FROM deposit; DELETE FROM houseunion;
  DELETE FROM `order`; DELETE FROM orderdetail; DELETE FROM returnorder;
  DELETE FROM materialsaledetail; DELETE FROM materialreturndetail;
  DELETE FROM rechargerecord; DELETE FROM exchangerecord; DELETE FROM debtrecord; DELETE FROM debtclearrecord;
  DELETE FROM payment; DELETE FROM shiftwork; DELETE FROM shiftworkrecord;
  DELETE FROM productrecord; DELETE FROM productstock; DELETE FROM materialrecord; DELETE FROM materialstock;
  DELETE FROM opelog; DELETE FROM loginlog; DELETE FROM printlog; DELETE FROM callrecord; DELETE FROM housefault;
  DELETE FROM reserve; DELETE FROM playhost;
  UPDATE houseinfo SET state = 0;
END//

-- 清除全部资料：业务数据与基础资料（保留系统设置、用户、角色、权限、报表设置与平日设置）
CREATE PROCEDURE clearAllData()
BEGIN
  CALL clearBusData();
  DELETE FROM member; DELETE FROM memberrule; DELETE FROM productmember; DELETE FROM producttypemember;
  DELETE FROM productinfo; DELETE FROM productype; DELETE FROM productmaterial;
  DELETE FROM productpackage; DELETE FROM productpackagedetail;
  DELETE FROM materials; DELETE FROM materialtype;
  DELETE FROM houseinfo; DELETE FROM housetype; DELETE FROM housebind; DELETE FROM chargmode;
  DELETE FROM specialday WHERE spName NOT IN ('Normal1', 'Normal2');
  DELETE FROM customremark; DELETE FROM paymenttype; DELETE FROM printers; DELETE FROM terminal; DELETE FROM station;
END//

-- 商品库存清零
CREATE PROCEDURE resetProductStor()
BEGIN
  UPDATE productinfo SET stor = 0;
END//

-- 自动结算时间：开台 autoCalMinute 分钟后仍未计时的包厢，自开台时刻起算满该分钟数时开始计时（同 HouseService.StartCalTime）
CREATE PROCEDURE checkCalTime()
BEGIN
  DECLARE m INT DEFAULT -1;
  SELECT CAST(`value` AS SIGNED) INTO m FROM sysconfig WHERE `key` = 'autoCalMinute';
  IF m >= 0 THEN
    CREATE TEMPORARY TABLE tmp_cal AS
      SELECT hr.id, hr.houseId, hi.houseType, DATE_ADD(hr.insertedTime, INTERVAL m MINUTE) AS beginTime
      FROM houserecord hr INNER JOIN houseinfo hi ON hi.houseId = hr.houseId
      WHERE hr.state = 1 AND hr.calState = 0 AND hr.insertedTime <= DATE_SUB(NOW(), INTERVAL m MINUTE)
        AND NOT EXISTS (SELECT 1 FROM timeslice ts WHERE ts.recordId = hr.id AND ts.houseId = hr.houseId AND ts.isEnd = 0);
    UPDATE houserecord hr INNER JOIN tmp_cal t ON t.id = hr.id SET hr.startDate = t.beginTime, hr.calState = 1;
    INSERT INTO timeslice(recordId, houseId, beginTime, isEnd, typeId) SELECT id, houseId, beginTime, 0, houseType FROM tmp_cal;
    DROP TEMPORARY TABLE tmp_cal;
  END IF;
END//

-- 自动删除预约：预约时间过了 autoCancelReserve 分钟的预约删除，预定的包厢回到空闲（同 ReserveService.DeleteReserve）
CREATE PROCEDURE checkReserve()
BEGIN
  DECLARE m INT DEFAULT -1;
  SELECT CAST(`value` AS SIGNED) INTO m FROM sysconfig WHERE `key` = 'autoCancelReserve';
  IF m >= 0 THEN
    CREATE TEMPORARY TABLE tmp_reserve AS SELECT id, houseId FROM reserve WHERE useTime <= DATE_SUB(NOW(), INTERVAL m MINUTE);
    UPDATE houseinfo SET state = 0 WHERE state = 2 AND houseId IN (SELECT houseId FROM tmp_reserve);
    DELETE FROM reserve WHERE id IN (SELECT id FROM tmp_reserve);
    DROP TEMPORARY TABLE tmp_reserve;
  END IF;
END//

DELIMITER ;
